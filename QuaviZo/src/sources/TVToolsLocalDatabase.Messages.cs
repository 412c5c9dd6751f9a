/*
 * Reads and writes messages, message items and licence items in an OleDb database (Access/Jet SQL:
 * DELETE *, #date# literals, @@Identity). Every public method first switches on TVT.typeDB and
 * hands the call to a CE or SQL Server variant, and runs its own OleDb code only for other values.
 * That code opens a new connection for the one call and closes it in a finally block. Exceptions
 * are caught and stored in this.error instead of being thrown. Inserts write the generated key
 * back into the object's compteur, and later updates and deletes find rows by that key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves a licence's item changes over one connection. Each entry of dashboard.ldi with
        /// compteur 0 is inserted into Licences and gets its new key written back. Any other entry
        /// updates the row with that compteur. Then each entry of dashboard.ldiD deletes its row.
        /// Returns true once at least one insert has completed.
        /// </summary>
        public bool TVTLicenceItemsUpdateAll(TVTLicence dashboard)
        {
            // typeDB values 1 and 2 pass the whole job to other back ends and return their result.
            // Any other value falls through to the OleDb code below.
            switch (TVT.typeDB)
            {
                case 1: return TELREVEXLicenceItemsUpdateAllCE(dashboard);
                case 2: return TVTLicenceItemsUpdateAllSQL(dashboard);
            }
            // Set to true after the first completed insert and never reset. It tells the caller
            // that new keys were assigned to items.
            Boolean addN = false;

            OleDbConnection oleDbConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never
            // negative. Elapsed time later is the masked end minus this value, e.g. 1250 - 1000 =
            // 250 ms.
            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {
                // The connection exists only for this call and is closed and disposed in the
                // finally block on every path.
                oleDbConnection = new OleDbConnection(myConnectionString);

                if (oleDbConnection != null)
                {
                    // If Open throws, for example because the file or provider cannot be reached,
                    // no statement runs and the catch below records the message.
                    oleDbConnection.Open();

                    //---INSERTION DES ELEMENTS DES LICENCES -----------------
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        // The first failing statement leaves the loop through the exception. No
                        // transaction wraps these statements, so rows written before the failure
                        // stay written and later entries are skipped.
                        for (Int32 i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLicenceItem Item = dashboard.ldi[i];
                            // compteur 0 marks an item that has no row yet. After the insert it
                            // holds the generated key, so a second call with the same object
                            // updates the row instead of inserting it again.
                            if (Item.compteur == 0)
                            {
                                // level is put into the SQL text as a quoted string. name and the
                                // three Param values go through positional ? placeholders.
                                string reqSQL = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                                reqSQL = reqSQL + "'" + Item.level.ToString() + "',";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?);";
                                // The debug log receives the item name and the full SQL text
                                // before the command runs.
                                TVT.AjouteDebug("TVTLicenceItemAdd:" + Item.name);
                                TVT.AjouteDebug(reqSQL);
                                // OleDb binds ? placeholders by position, not by name. The
                                // parameters must therefore be added in the order name, Param1,
                                // Param2, Param3; the @ names are only labels.
                                OleDbCommand insertCommand = new OleDbCommand(reqSQL);

                                insertCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = Item.name;
                                insertCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = Item.Param1;
                                insertCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = Item.Param2;
                                insertCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = Item.Param3;

                                insertCommand.Connection = oleDbConnection;
                                insertCommand.ExecuteNonQuery();

                                // @@Identity returns the last key generated on this connection, so
                                // it has to run on the same open connection right after the
                                // insert. The same command object is reused with new text.
                                reqSQL = "Select @@Identity";
                                insertCommand.CommandText = reqSQL;
                                // The cast unboxes the scalar and succeeds only if the provider
                                // returns a boxed Int32. Any other type throws
                                // InvalidCastException, which the catch records.
                                Item.compteur = (Int32)insertCommand.ExecuteScalar();
                                TVT.AjouteDebug("compteur=" + Item.compteur.ToString());

                                insertCommand.Dispose();
                                addN = true;
                            }
                            else
                            {
                                // The row is found by its compteur, which is concatenated into the
                                // WHERE clause. level is not rewritten here; only name and the
                                // three Param columns are.
                                string reqSQL = "UPDATE Licences SET Licences.[name]=?";
                                reqSQL = reqSQL + ",Licences.[Param1]=?";
                                reqSQL = reqSQL + ",Licences.[Param2]=?";
                                reqSQL = reqSQL + ",Licences.[Param3]=?";
                                reqSQL = reqSQL + " WHERE ((Licences.Compteur)=" + Item.compteur.ToString() + ");";
                                TVT.AjouteDebug("TVTLicenceItem:" + reqSQL);

                                // As with the insert, the parameter order must follow the
                                // placeholder order in the SET list.
                                OleDbCommand updateCommand = new OleDbCommand(reqSQL);
                                updateCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = Item.name;
                                updateCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = Item.Param1;
                                updateCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = Item.Param2;
                                updateCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = Item.Param3;

                                updateCommand.Connection = oleDbConnection;
                                updateCommand.ExecuteNonQuery();
                                updateCommand.Dispose();
                            }
                        }
                    }
                    //---SUPPRIMER LES ELEMENTS DES LICENCES -----------------
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        // Deletions run only after every ldi entry has been inserted or updated,
                        // on the same connection. An entry whose compteur is still 0 matches no
                        // row unless a stored row has key 0.
                        for (Int32 i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldiD[i];

                            OleDbCommand update2Command;

                            // DELETE * FROM is the Access/Jet form of DELETE. The key is appended
                            // as its integer text.
                            string reqDELSQL = "DELETE * FROM Licences WHERE (((Licences.compteur)=" + user.compteur.ToString() + "));";
                            update2Command = new OleDbCommand(reqDELSQL);
                            update2Command.Connection = oleDbConnection;
                            update2Command.ExecuteNonQuery();
                            update2Command.Dispose();
                        }
                    }
                }
                        
            }
            catch (Exception e)
            {
                // The exception is swallowed. The caller sees it only through the error field and
                // the returned flag, which keeps any true value set before the failure.
                this.error = e.Message;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAll catch error= " + e.Message);
            }
            finally
            {
                //Close the connection
                if (oleDbConnection != null)
                {
                    // Close is skipped when Open never succeeded. Dispose runs either way.
                    if (oleDbConnection.State == ConnectionState.Open)
                        oleDbConnection.Close();

                    oleDbConnection.Dispose();
                }
            }

            // Duration is logged only when tracing is enabled. This method logs under the same
            // label as the message update methods.
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + tick.ToString() + "ms");
            }

            return addN;
        }

        /// <summary>
        /// Loads every item whose dashboard column equals the argument, highest order value first.
        /// Returns an empty list when nothing matches. On an error it returns whatever rows were
        /// read before the failure.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {
                // The CE and SQL Server variants build and return their own list; only other
                // database types reach the OleDb reader below.
                case TVTACCESS.CE: return getTELREVEXMessageItemListCE(dashboard);
                case TVTACCESS.SQLSERVER: return getTVTMessageItemListSQL(dashboard);
            }
            List<TVTMessageItem> tvtMessageItemList = new List<TVTMessageItem>();

            OleDbConnection oleDbConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {                          
                // Reads use the separate read connection string. Every write method here uses
                // myConnectionString.
                oleDbConnection = new OleDbConnection(myConnectionStringRead);

                if (oleDbConnection != null)
                {                 
                    oleDbConnection.Open();

                    // The dashboard number is appended as text, and DESC puts the largest order
                    // value first.
                    string reqSQL = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=" + dashboard.ToString() + ") ORDER BY MMessageItems.[order] DESC;";
                    OleDbCommand selectCommand = new OleDbCommand(reqSQL);

                    selectCommand.Connection = oleDbConnection;

                    OleDbDataReader reader = selectCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTMessageItem user = new TVTMessageItem();

                        // Columns are read by position. The table must therefore have the order
                        // compteur, dashboard, type, mid, order, name, Param1 to Param5, dt. A
                        // NULL column leaves that field at the new object's default, and a column
                        // of another type throws and ends the loop early.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.dashboard = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.type = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.mid = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) user.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.name = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.Param5 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) user.dt = reader.GetDateTime(11);
                        
                        // Items are appended in reader order, so the list keeps the descending
                        // order of the query.
                        tvtMessageItemList.Add(user);
                    }
                    // On success the reader is closed before the connection. On an exception this
                    // is skipped and only the connection is closed in finally.
                    reader.Close();
                    reader.Dispose();

                }
            }
            catch (Exception e)
            {
                // The error is logged and stored. The list, possibly partial, is still returned
                // below.
                this.error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                //Close the connection
                if (oleDbConnection != null)
                {
                    if (oleDbConnection.State == ConnectionState.Open)
                        oleDbConnection.Close();

                    oleDbConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + tick.ToString() + "ms");
            }

            return tvtMessageItemList;
        }

        /// <summary>
        /// Rewrites one stored item, found by user.compteur, with all its current fields except
        /// dashboard. Nothing is inserted: if no row has that key the update changes nothing and no
        /// error is reported.
        /// </summary>
        public void TVTMessageItemsUpdate(TVTMessageItem user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TELREVEXMessageItemsUpdateCE(user); break;
                case TVTACCESS.SQLSERVER: TVTMessageItemsUpdateSQL(user); break;
                // Only this default branch times the work. The CE and SQL Server cases delegate
                // and break at once.
                default:
                    OleDbConnection oleDbConnection = null;

                    // The same masked-tick timing as the other methods; tracing is checked after
                    // the connection is released.
                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            // Seconds and smaller parts of dt are dropped, so the stored value has
                            // minute precision. The string goes between # signs below, which is
                            // how Access delimits a date literal.
                            string dstr = user.dt.ToString("yyyy-MM-dd HH:mm");

                            // type, mid and order are written as quoted text from ToString, and
                            // the database converts them to the column types. name and Param1 to
                            // Param5 are bound as parameters.
                            string reqSQL = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                            reqSQL = reqSQL + ",MMessageItems.[type]='" + user.type.ToString() + "'";
                            reqSQL = reqSQL + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                            reqSQL = reqSQL + ",MMessageItems.[order]='" + user.order.ToString() + "'";
                            reqSQL = reqSQL + ",MMessageItems.[Param1]=?";
                            reqSQL = reqSQL + ",MMessageItems.[Param2]=?";
                            reqSQL = reqSQL + ",MMessageItems.[Param3]=?";
                            reqSQL = reqSQL + ",MMessageItems.[Param4]=?";
                            reqSQL = reqSQL + ",MMessageItems.[Param5]=?";
                            reqSQL = reqSQL + ",MMessageItems.[dt]=#" + dstr + "#";
                            reqSQL = reqSQL + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                            TVT.AjouteDebug("TVTMessageItem:" + reqSQL);

                            OleDbCommand updateCommand = new OleDbCommand(reqSQL);
                            // Six parameters in placeholder order: name, then Param1 to Param5.
                            // name is declared with size 255 and each Param value with size 4000.
                            updateCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            updateCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            updateCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            updateCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            updateCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            updateCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                            updateCommand.Connection = oleDbConnection;
                            updateCommand.ExecuteNonQuery();
                            updateCommand.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                        // Failures here are stored in the error field but not written to the debug
                        // log.
                        this.error = e.Message;
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the same insert, update and delete cycle as the licence version, for message items
        /// in message.ldi and message.ldiD. compteur 0 inserts a row and writes back the new key.
        /// Any other value rewrites the row with that key. Each ldiD entry then removes its row.
        /// Returns true once any insert has completed.
        /// </summary>
        public Boolean TVTMessageItemsUpdateAll(TVTMessage message)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return TELREVEXMessageItemsUpdateAllCE(message);
                case TVTACCESS.SQLSERVER: return TVTMessageItemsUpdateAllSQL(message);
            }
            // Same meaning as in the licence method: true after the first completed insert, never
            // reset afterwards.
            Boolean addN = false;

            OleDbConnection oleDbConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {
                oleDbConnection = new OleDbConnection(myConnectionString);

                if (oleDbConnection != null)
                {
                    oleDbConnection.Open();

                    //---INSERTION DES ELEMENTS DES MESSAGES -----------------
                    if (message.ldi != null && message.ldi.Count > 0)
                    {
                        for (Int32 i = 0; i < message.ldi.Count; i++)
                        {
                            TVTMessageItem Item = message.ldi[i];
                            // dt is formatted once per item at minute precision and used by
                            // whichever branch runs.
                            string dstr = Item.dt.ToString("yyyy-MM-dd HH:mm");

                            if (Item.compteur == 0)
                            {
                                // Eleven columns are listed. Four numbers and the date are
                                // embedded in the text, and the six text values are placeholders,
                                // so the number of ? must equal the six parameters added below.
                                string reqSQL = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                // dashboard is taken from each item as it stands. This method does
                                // not copy the message's own compteur into it.
                                reqSQL = reqSQL + "'" + Item.dashboard.ToString() + "',";
                                reqSQL = reqSQL + "'" + Item.type.ToString() + "',";
                                reqSQL = reqSQL + "'" + Item.mid.ToString() + "',";
                                reqSQL = reqSQL + "'" + Item.order.ToString() + "',";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "#" + dstr + "#);";
                                TVT.AjouteDebug("TVTMessageItemAdd:" + Item.name);

                                OleDbCommand insertCommand = new OleDbCommand(reqSQL);

                                insertCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = Item.name;
                                insertCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = Item.Param1;
                                insertCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = Item.Param2;
                                insertCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = Item.Param3;
                                insertCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = Item.Param4;
                                insertCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = Item.Param5;

                                insertCommand.Connection = oleDbConnection;
                                insertCommand.ExecuteNonQuery();

                                reqSQL = "Select @@Identity";
                                insertCommand.CommandText = reqSQL;
                                // The key is written back into the caller's item object. A later
                                // call for the same message therefore updates these items instead
                                // of inserting them again.
                                Item.compteur = (Int32)insertCommand.ExecuteScalar();

                                insertCommand.Dispose();

                                addN = true;
                            }
                            else
                            {
                                // dashboard is not in the SET list, so this path never moves an
                                // item to another message.
                                string reqSQL = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                                reqSQL = reqSQL + ",MMessageItems.[type]='" + Item.type.ToString() + "'";
                                reqSQL = reqSQL + ",MMessageItems.[mid]='" + Item.mid.ToString() + "'";
                                reqSQL = reqSQL + ",MMessageItems.[order]='" + Item.order.ToString() + "'";
                                reqSQL = reqSQL + ",MMessageItems.[Param1]=?";
                                reqSQL = reqSQL + ",MMessageItems.[Param2]=?";
                                reqSQL = reqSQL + ",MMessageItems.[Param3]=?";
                                reqSQL = reqSQL + ",MMessageItems.[Param4]=?";
                                reqSQL = reqSQL + ",MMessageItems.[Param5]=?";
                                reqSQL = reqSQL + ",MMessageItems.[dt]=#" + dstr + "#";
                                reqSQL = reqSQL + " WHERE ((MMessageItems.Compteur)=" + Item.compteur.ToString() + ");";
                                TVT.AjouteDebug("TVTMessageItem:" + reqSQL);

                                OleDbCommand updateCommand = new OleDbCommand(reqSQL);
                                updateCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = Item.name;
                                updateCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = Item.Param1;
                                updateCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = Item.Param2;
                                updateCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = Item.Param3;
                                updateCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = Item.Param4;
                                updateCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = Item.Param5;

                                updateCommand.Connection = oleDbConnection;
                                updateCommand.ExecuteNonQuery();
                                updateCommand.Dispose();
                            }
                        }
                    }
                    //---SUPPRIMER LES ELEMENTS DES MESSAGES -----------------
                    if (message.ldiD != null && message.ldiD.Count > 0)
                    {
                        // Removals run after all upserts and use the same open connection.
                        for (Int32 i = 0; i < message.ldiD.Count; i++)
                        {
                            TVTMessageItem user = message.ldiD[i];

                            OleDbCommand update2Command;

                            string reqDELSQL = "DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)=" + user.compteur.ToString() + "));";
                            update2Command = new OleDbCommand(reqDELSQL);
                            update2Command.Connection = oleDbConnection;
                            update2Command.ExecuteNonQuery();
                            update2Command.Dispose();
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // The failure is stored but not logged. addN is still returned and may be true
                // even though later items were not processed.
                this.error = e.Message;
            }
            finally
            {
                //Close the connection
                if (oleDbConnection != null)
                {
                    if (oleDbConnection.State == ConnectionState.Open)
                        oleDbConnection.Close();

                    oleDbConnection.Dispose();
                }
            }

            // The label is shared with the single-item update, so the log alone does not show
            // which method ran.
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + tick.ToString() + "ms");
            }

            return addN;
        }

        /// <summary>
        /// Deletes the single item row whose compteur equals id. An id that matches nothing deletes
        /// nothing and raises no error.
        /// </summary>
        public void TVTMessageItemDelete(int id)
        {
            // Logged before dispatch, so the call is traced for every database type.
            TVT.AjouteDebug("TVTMessageDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageItemDeleteCE(id); break;
                case TVTACCESS.SQLSERVER: TVTMessageItemDeleteSQL(id); break;
                default:
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            OleDbCommand update2Command;

                            // Access/Jet DELETE keyed on the compteur column; id is appended as
                            // its integer text.
                            string reqDELSQL = "DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id.ToString() + "));";
                            update2Command = new OleDbCommand(reqDELSQL);
                            update2Command.Connection = oleDbConnection;
                            update2Command.ExecuteNonQuery();
                            update2Command.Dispose();

                        }

                    }
                    catch (Exception e)
                    {
                        this.error = e.Message;
                        TVT.AjouteDebug("TVTMessageDelete error=" + error);
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes every row of MMessageItems, for all dashboards at once.
        /// </summary>
        public void TVTMessageItemClear()
        {
            // Logged before the back-end switch for every database type.
            TVT.AjouteDebug("TVTMessageClear");
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageItemClearCE(); break;
                case TVTACCESS.SQLSERVER: TVTMessageItemClearSQL(); break;
                default:
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            OleDbCommand update2Command;

                            // There is no WHERE clause, so the whole table is emptied.
                            string reqDELSQL = "DELETE * FROM MMessageItems;";
                            update2Command = new OleDbCommand(reqDELSQL);
                            update2Command.Connection = oleDbConnection;
                            update2Command.ExecuteNonQuery();
                            update2Command.Dispose();

                        }

                    }
                    catch (Exception e)
                    {
                        this.error = e.Message;
                        TVT.AjouteDebug("TVTMessageItemClear error=" + error);
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageItemClear: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Deletes every item that belongs to one message, matching the dashboard column against
        /// message.compteur. message.ldi and message.ldiD are not read.
        /// </summary>
        public void TVTMessageItemDeleteAll(TVTMessage message)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageItemDeleteAllCE(message); break;
                case TVTACCESS.SQLSERVER: TVTMessageItemDeleteAllSQL(message); break;
                default:
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            OleDbCommand update2Command;

                            // message.compteur must already be set. A value of 0 matches only
                            // items stored with dashboard 0.
                            string reqDELSQL = "DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + message.compteur.ToString() + "));";
                            update2Command = new OleDbCommand(reqDELSQL);
                            update2Command.Connection = oleDbConnection;
                            update2Command.ExecuteNonQuery();
                            update2Command.Dispose();

                        }

                    }
                    catch (Exception e)
                    {
                        // Logged with the same prefix as the single-item delete.
                        this.error = e.Message;
                        TVT.AjouteDebug("TVTMessageDelete error=" + error);
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts one item as a new row whatever its current compteur, then stores the generated
        /// key in user.compteur. On failure compteur keeps its previous value.
        /// </summary>
        public void TVTMessageItemAdd(TVTMessageItem user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageItemAddCE(user); break;
                case TVTACCESS.SQLSERVER: TVTMessageItemAddSQL(user); break;
                default:
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        // A new connection for this single insert; the key query below must use it
                        // too.
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            // Minute precision: seconds are not stored.
                            string dstr = user.dt.ToString("yyyy-MM-dd HH:mm");

                            // The column list and value list must stay aligned. The six ? are
                            // filled from the parameters added below in the order name, Param1 to
                            // Param5.
                            string reqSQL = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                            reqSQL = reqSQL + "'" + user.dashboard.ToString() + "',";
                            reqSQL = reqSQL + "'" + user.type.ToString() + "',";
                            reqSQL = reqSQL + "'" + user.mid.ToString() + "',";
                            reqSQL = reqSQL + "'" + user.order.ToString() + "',";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "?,";
                            reqSQL = reqSQL + "#" + dstr + "#);";
                            TVT.AjouteDebug("TVTMessageItemAdd:" + user.name);

                            OleDbCommand insertCommand = new OleDbCommand(reqSQL);

                            insertCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            insertCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            insertCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            insertCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            insertCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            insertCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                            insertCommand.Connection = oleDbConnection;
                            insertCommand.ExecuteNonQuery();

                            // Must follow the insert on the same connection so that @@Identity
                            // gives this insert's key.
                            reqSQL = "Select @@Identity";
                            insertCommand.CommandText = reqSQL;
                            // If the insert succeeded but this read fails, the row exists while
                            // user.compteur still holds its old value.
                            user.compteur = (Int32)insertCommand.ExecuteScalar();

                            insertCommand.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                        this.error = e.Message;
                        TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts every entry of message.ldi as a new row over one connection and writes each new
        /// key back to its entry. compteur is not checked, so entries that already have rows get
        /// another row each. message.ldiD is ignored.
        /// </summary>
        public void TVTMessageItemAddAll(TVTMessage message)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageItemAddAllCE(message); break;
                case TVTACCESS.SQLSERVER: TELREVEXMessageItemAddAllSQL(message); break;
                default:
                    // Only the OleDb branch has a body here; the other back ends are delegated.
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            // ldi is not null-checked here. A null list throws when Count is read,
                            // and the catch records it with nothing inserted.
                            for (Int32 i = 0; i < message.ldi.Count; i++)
                            {
                                TVTMessageItem user = message.ldi[i];

                                string dstr = user.dt.ToString("yyyy-MM-dd HH:mm");

                                string reqSQL = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                reqSQL = reqSQL + "'" + user.dashboard.ToString() + "',";
                                reqSQL = reqSQL + "'" + user.type.ToString() + "',";
                                reqSQL = reqSQL + "'" + user.mid.ToString() + "',";
                                reqSQL = reqSQL + "'" + user.order.ToString() + "',";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "?,";
                                reqSQL = reqSQL + "#" + dstr + "#);";
                                // The debug line reuses the single-add label.
                                TVT.AjouteDebug("TVTMessageItemAdd:" + user.name);

                                OleDbCommand insertCommand = new OleDbCommand(reqSQL);

                                insertCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                                insertCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                                insertCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                                insertCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                                insertCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                                insertCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                                insertCommand.Connection = oleDbConnection;
                                insertCommand.ExecuteNonQuery();

                                reqSQL = "Select @@Identity";
                                insertCommand.CommandText = reqSQL;
                                // An exception on any entry stops the loop. Entries before it stay
                                // inserted with their new keys, and later ones are untouched.
                                user.compteur = (Int32)insertCommand.ExecuteScalar();

                                insertCommand.Dispose();
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        this.error = e.Message;
                        TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the MMessages rows of one company, ordered by name. When the company has none,
        /// it creates a default "Master Level" row with level 0 and dirType 1 and returns that, so
        /// a call that succeeds never returns an empty list.
        /// </summary>
        public List<TVTMessage> getTVTMessageList(Int32 company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return getTVTMessageListCE(company_ID);
                case TVTACCESS.SQLSERVER: return getTELREVEXMessageListSQL(company_ID);
            }
            List<TVTMessage> tvtList = new List<TVTMessage>();

            OleDbConnection oleDbConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;

            try
            {                          
                oleDbConnection = new OleDbConnection(myConnectionStringRead);

                if (oleDbConnection != null)
                {                 
                    oleDbConnection.Open();

                    // company_ID is appended as text, and rows are sorted by name ascending.
                    string reqSQL = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";
                    OleDbCommand selectCommand = new OleDbCommand(reqSQL);

                    selectCommand.Connection = oleDbConnection;

                    OleDbDataReader reader = selectCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTMessage user = new TVTMessage();

                        // Read by column position: compteur, company_ID, name, Bdds, level, Param1
                        // to Param5, dirType. A NULL column leaves the new object's default value.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.company_ID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.Bdds = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.level = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.Param1 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.Param2 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param3 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param4 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param5 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.dirType = reader.GetInt32(10);
                        
                        tvtList.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();

                    // The reader is closed before this point, which ADO.NET requires before
                    // another command can run on the same connection.
                    if (tvtList.Count == 0)
                    {
                        // name is the only parameter. level 0, dirType 1 and company_ID are
                        // literals in the text.
                        reqSQL = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                        reqSQL = reqSQL + "?,";
                        reqSQL = reqSQL + "'0',";
                        reqSQL = reqSQL + "'1',";
                        reqSQL = reqSQL + "'" + company_ID.ToString() + "');";
                      
                        selectCommand = new OleDbCommand(reqSQL);

                        // The name parameter is sized 50 here, while the update method sizes it
                        // 255.
                        selectCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";
                       
                        selectCommand.Connection = oleDbConnection;
                        selectCommand.ExecuteNonQuery();

                        // The insert command is reused on the same connection so that @@Identity
                        // yields the key of the row just created.
                        reqSQL = "Select @@Identity";
                        selectCommand.CommandText = reqSQL;

                        // The returned object is built from the values just written rather than
                        // read back. Bdds and the Param fields keep the object's defaults.
                        TVTMessage user = new TVTMessage();
                        user.compteur = (Int32)selectCommand.ExecuteScalar();
                        user.level = 0;
                        user.name = "Master Level";
                        user.dirType = 1;
                        user.company_ID = company_ID;
                        tvtList.Add(user);

                        selectCommand.Dispose();
                    }

                }
            }
            catch (Exception e)
            {
                // On an error the list may be empty or partial. For example, if the default insert
                // fails, the company still has no row and an empty list is returned.
                this.error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                //Close the connection
                if (oleDbConnection != null)
                {
                    if (oleDbConnection.State == ConnectionState.Open)
                        oleDbConnection.Close();

                    oleDbConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + tick.ToString() + "ms");
            }

            return tvtList;
        }

        /// <summary>
        /// Rewrites the MMessages row whose compteur matches user.compteur: name, Bdds, level,
        /// dirType and Param1 to Param5. company_ID is left unchanged. A key that matches no row
        /// changes nothing.
        /// </summary>
        public void TVTMessageUpdate(TVTMessage user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: TVTMessageUpdateCE(user); break;
                case TVTACCESS.SQLSERVER: TELREVEXMessageUpdateSQL(user); break;
                default:
                    OleDbConnection oleDbConnection = null;

                    int ticks = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        oleDbConnection = new OleDbConnection(myConnectionString);

                        if (oleDbConnection != null)
                        {
                            oleDbConnection.Open();

                            // Two placeholders come first (name, Bdds), then Level and dirType as
                            // quoted literals, then five more placeholders. The seven parameters
                            // below must follow this exact order.
                            string reqSQL = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                            reqSQL = reqSQL + ",MMessages.[Level]='" + user.level.ToString() + "'";
                            reqSQL = reqSQL + ",MMessages.[dirType]='" + user.dirType.ToString() + "'";
                            reqSQL = reqSQL + ",MMessages.[Param1]=?";
                            reqSQL = reqSQL + ",MMessages.[Param2]=?";
                            reqSQL = reqSQL + ",MMessages.[Param3]=?";
                            reqSQL = reqSQL + ",MMessages.[Param4]=?";
                            reqSQL = reqSQL + ",MMessages.[Param5]=?";
                            reqSQL = reqSQL + " WHERE ((MMessages.Compteur)=" + user.compteur.ToString() + ");";
                            TVT.AjouteDebug("TVTMessage:" + reqSQL);

                            OleDbCommand updateCommand = new OleDbCommand(reqSQL);
                            // The order name, Bdds, Param1 to Param5 mirrors the positions of the
                            // seven ? markers.
                            updateCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            updateCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                            updateCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            updateCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            updateCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            updateCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            updateCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                            updateCommand.Connection = oleDbConnection;
                            updateCommand.ExecuteNonQuery();
                            updateCommand.Dispose();
                        }

                    }
                    catch (Exception e)
                    {
                        // Not logged; callers must read the error field to learn of a failure.
                        this.error = e.Message;
                    }
                    finally
                    {
                        //Close the connection
                        if (oleDbConnection != null)
                        {
                            if (oleDbConnection.State == ConnectionState.Open)
                                oleDbConnection.Close();

                            oleDbConnection.Dispose();
                        }
                    }

                    if (TVT.traceDuration)
                    {
                        int tick = (Environment.TickCount & Int32.MaxValue) - ticks;
                        TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + tick.ToString() + "ms");
                    }
                    break;
            }
        }
    }
}
