/*
 * Persists licence items, message dashboards and their message items: each public method reads,
 * inserts, updates or deletes rows and keeps generated keys on the caller's objects. Every method
 * first checks TVT.typeDB: 1 and 2 hand the whole call to the matching CE or SQL variant. Any
 * other value runs the OleDb path written here, which uses Access-style SQL (bracketed names,
 * #...# date literals, DELETE *). Failures are caught, and the message is stored in the shared
 * error field instead of being thrown. When TVT.traceDuration is set, each method logs how long
 * its database work took.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using System.Data.Common;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes a licence's pending changes. Items in ldi with compteur 0 are inserted and the
        /// rest are updated. Then each item in ldiD is deleted by its key. All of this runs on one
        /// connection, and each statement commits on its own, so an exception midway leaves the
        /// earlier writes in place. Returns true only if at least one insert ran.
        /// </summary>
        public Boolean TVTLicenceItemsUpdateAll(TVTLicence dashboard)
        {
            // Values 1 and 2 return the CE or SQL variant's result at once. Any other value breaks
            // out and falls through to the OleDb code below.
            switch (TVT.typeDB)
            {
                case 1:
                    return TVTLicenceItemsUpdateAllCE(dashboard);
                case 2:
                    return TVTLicenceItemsUpdateAllSQL(dashboard);
                default:
                    break;
            }

            // Stays false when every item is an update, when both lists are empty, or when an
            // exception happens before the first insert.
            Boolean result = false;

            OleDbConnection cnx = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick is always between
            // 0 and Int32.MaxValue, like the value read again at the end.
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    // The connection is opened once and reused by every insert, update and delete
                    // below. The later "Select @@Identity" depends on this.
                    cnx.Open();

                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLicenceItem uti = dashboard.ldi[i];
                            // A compteur of 0 marks an item that has no row yet. Any other value
                            // is taken as the key of an existing Licences row.
                            if (uti.compteur == 0)
                            {
                                // Only level is written into the SQL text, as a quoted literal;
                                // for example, level 2 becomes '2'. The four text columns are sent
                                // as ? placeholders.
                                string SQL1 = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                                SQL1 += "'" + uti.level.ToString() + "',";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?);";

                                TVT.AjouteDebug("TVTLicenceItemAdd:" + uti.name);
                                // The logged text holds the ? markers, not the bound values.
                                TVT.AjouteDebug(SQL1);

                                OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                                // OleDb binds ? placeholders by position, not by name, so these
                                // Add calls must stay in the same order as name, Param1, Param2
                                // and Param3 in the statement.
                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = uti.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = uti.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = uti.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = uti.Param3;

                                myCommand1.Connection = cnx;
                                myCommand1.ExecuteNonQuery();

                                // The same command and connection are reused, so @@Identity
                                // returns the autonumber created by the INSERT just above. The
                                // parameters left on the command are not referenced by this query.
                                SQL1 = "Select @@Identity";
                                myCommand1.CommandText = SQL1;
                                // Writing the new key back into the caller's item means a later
                                // call updates this row instead of inserting it again.
                                uti.compteur = (int)myCommand1.ExecuteScalar();
                                TVT.AjouteDebug("compteur=" + uti.compteur.ToString());

                                myCommand1.Dispose();
                                result = true;
                            }
                            else
                            {
                                // Level is not part of the SET list, so an update leaves the
                                // stored level unchanged.
                                string SQL1 = "UPDATE Licences SET Licences.[name]=?";
                                SQL1 += ",Licences.[Param1]=?";
                                SQL1 += ",Licences.[Param2]=?";
                                SQL1 += ",Licences.[Param3]=?";
                                // The row is chosen by the item's compteur, which is written into
                                // the text as a number.
                                SQL1 += " WHERE ((Licences.Compteur)=" + uti.compteur.ToString() + ");";
                                TVT.AjouteDebug("TVTLicenceItem:" + SQL1);
                                OleDbCommand myCommand1 = new OleDbCommand(SQL1);

                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = uti.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = uti.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = uti.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = uti.Param3;

                                myCommand1.Connection = cnx;
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }
                        }
                    }

                    // Deletions run after all inserts and updates. An item with compteur 0 in ldiD
                    // matches no row, since the inserts above give each new item a nonzero key.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLicenceItem uti = dashboard.ldiD[i];
                            // DELETE * is Access syntax, and the key is put into the text
                            // directly. Each item needs its own command.
                            OleDbCommand myCommand1 = new OleDbCommand("DELETE * FROM Licences WHERE (((Licences.compteur)="
                                + uti.compteur.ToString() + "));", cnx);

                            myCommand1.ExecuteNonQuery();
                            myCommand1.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is kept. Whatever was written before the failure stays, and
                // result keeps the value it had reached.
                this.error = ex.Message;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAll catch error= " + ex.Message);
            }
            finally
            {
                // Runs on success and on failure alike. The connection is closed only if Open
                // succeeded, then disposed in both cases.
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                // Both ticks are masked the same way. For example, a start of 1000 and an end of
                // 1250 logs 250ms.
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + ms.ToString() + "ms");
            }
            return result;
        }
        //********************************************************************


        public List<TVTMessageItem> getTVTMessageItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTMessageItemListCE(dashboard);
                case 2:
                    return getTVTMessageItemListSQL(dashboard);
                default:
                    break;
            }

            // Created before the try block, so the caller gets a list, never null, even when the
            // connection or query fails.
            List<TVTMessageItem> ldi = new List<TVTMessageItem>();

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                // Uses the read connection string, unlike the methods here that write.
                cnx = new OleDbConnection(myConnectionStringRead);
                if (cnx != null)
                {
                    cnx.Open();
                    // The dashboard number is put into the text directly. DESC puts the largest
                    // order value first; for example, orders 1, 5 and 3 come back as 5, 3, 1.
                    string SQL1 = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=" + dashboard.ToString() + ") ORDER BY MMessageItems.[order] DESC;";
                    OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                    myCommand1.Connection = cnx;

                    OleDbDataReader Reader1 = myCommand1.ExecuteReader();
                    while (Reader1.Read())
                    {
                        TVTMessageItem di = new TVTMessageItem();
                        // SELECT * is read by position, so ordinals 0 to 11 depend on the column
                        // order of MMessageItems. A NULL column leaves the field at the value
                        // TVTMessageItem's constructor gave it.
                        if (!Reader1.IsDBNull(0)) di.compteur = Reader1.GetInt32(0);
                        if (!Reader1.IsDBNull(1)) di.dashboard = Reader1.GetInt32(1);
                        if (!Reader1.IsDBNull(2)) di.type = Reader1.GetInt32(2);
                        if (!Reader1.IsDBNull(3)) di.mid = Reader1.GetInt32(3);
                        if (!Reader1.IsDBNull(4)) di.order = Reader1.GetInt32(4);
                        if (!Reader1.IsDBNull(5)) di.name = Reader1.GetString(5);
                        if (!Reader1.IsDBNull(6)) di.Param1 = Reader1.GetString(6);
                        if (!Reader1.IsDBNull(7)) di.Param2 = Reader1.GetString(7);
                        if (!Reader1.IsDBNull(8)) di.Param3 = Reader1.GetString(8);
                        if (!Reader1.IsDBNull(9)) di.Param4 = Reader1.GetString(9);
                        if (!Reader1.IsDBNull(10)) di.Param5 = Reader1.GetString(10);
                        // Column 11 must be a date/time column for GetDateTime to succeed. Its
                        // stored value has no seconds, because the writers below format dt without
                        // them.
                        if (!Reader1.IsDBNull(11)) di.dt = Reader1.GetDateTime(11);

                        ldi.Add(di);
                    }
                    // Runs only when the loop ends normally. On an exception, the reader is left
                    // for the connection's Close in finally.
                    Reader1.Close();
                    Reader1.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // The message is stored in error and logged. The partly filled list is still
                // returned below.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }

            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + ms.ToString() + "ms");
            }

            return ldi;
        }

        /// <summary>
        /// Overwrites every column of one existing MMessageItems row chosen by user.compteur,
        /// except dashboard. A compteur with no matching row changes nothing, and no error is
        /// raised.
        /// </summary>
        public void TVTMessageItemsUpdate(TVTMessageItem user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemsUpdateCE(user);
                    return;
                case 2:
                    TVTMessageItemsUpdateSQL(user);
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // Formatted to the minute, so seconds are dropped; for example, 14:05:37 is
                    // stored as 14:05.
                    string s1 = user.dt.ToString("yyyy-MM-dd HH:mm");
                    string SQL1 = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                    // type, mid and order are written into the text as quoted literals. For
                    // example, mid 7 becomes '7'.
                    SQL1 += ",MMessageItems.[type]='" + user.type.ToString() + "'";
                    SQL1 += ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                    SQL1 += ",MMessageItems.[order]='" + user.order.ToString() + "'";
                    SQL1 += ",MMessageItems.[Param1]=?";
                    SQL1 += ",MMessageItems.[Param2]=?";
                    SQL1 += ",MMessageItems.[Param3]=?";
                    SQL1 += ",MMessageItems.[Param4]=?";
                    SQL1 += ",MMessageItems.[Param5]=?";
                    // Access reads a value between # signs as a date/time literal.
                    SQL1 += ",MMessageItems.[dt]=#" + s1 + "#";
                    SQL1 += " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";

                    TVT.AjouteDebug("TVTMessageItem:" + SQL1);

                    OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                    // Six ? markers appear in the SQL, in the order name, Param1 to Param5. The
                    // Add calls must follow that order, because OleDb ignores the parameter names.
                    myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                    myCommand1.Connection = cnx;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // Unlike most methods here, the failure is only stored in error and is not written
                // to the debug log.
                error = ex.Message;
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + ms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Does for a message dashboard what TVTLicenceItemsUpdateAll does for licences. ldi items
        /// with compteur 0 are inserted and get their new key; the others are updated; then each
        /// item in ldiD is deleted by key. Returns true only if at least one insert ran.
        /// </summary>
        public Boolean TVTMessageItemsUpdateAll(TVTMessage dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return TVTMessageItemsUpdateAllCE(dashboard);
                case 2:
                    return TVTMessageItemsUpdateAllSQL(dashboard);
                default:
                    break;
            }

            Boolean result = false;

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();

                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTMessageItem uti = dashboard.ldi[i];
                            // Computed before the branch because both the INSERT and the UPDATE
                            // write dt as a minute-precision literal.
                            string s1 = uti.dt.ToString("yyyy-MM-dd HH:mm");
                            if (uti.compteur == 0)
                            {
                                // Eleven columns are listed. Four numbers and dt go in as
                                // literals, and the six text values go in as ? placeholders, in
                                // the order of the Add calls below.
                                string SQL1 = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                SQL1 += "'" + uti.dashboard.ToString() + "',";
                                SQL1 += "'" + uti.type.ToString() + "',";
                                SQL1 += "'" + uti.mid.ToString() + "',";
                                SQL1 += "'" + uti.order.ToString() + "',";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "?,";
                                SQL1 += "#" + s1 + "#);";

                                // Only the item's name is logged, not the SQL text, unlike the
                                // update branch.
                                TVT.AjouteDebug("TVTMessageItemAdd:" + uti.name);

                                OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = uti.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = uti.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = uti.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = uti.Param3;
                                myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = uti.Param4;
                                myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = uti.Param5;

                                myCommand1.Connection = cnx;
                                myCommand1.ExecuteNonQuery();

                                // Reads the key of the row just inserted on this connection and
                                // writes it back into the caller's item.
                                SQL1 = "Select @@Identity";
                                myCommand1.CommandText = SQL1;
                                uti.compteur = (int)myCommand1.ExecuteScalar();

                                myCommand1.Dispose();
                                result = true;
                            }
                            else
                            {
                                // Unlike the insert, the update leaves the dashboard column
                                // unchanged, so an item cannot be moved to another dashboard this
                                // way.
                                string SQL1 = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                                SQL1 += ",MMessageItems.[type]='" + uti.type.ToString() + "'";
                                SQL1 += ",MMessageItems.[mid]='" + uti.mid.ToString() + "'";
                                SQL1 += ",MMessageItems.[order]='" + uti.order.ToString() + "'";
                                SQL1 += ",MMessageItems.[Param1]=?";
                                SQL1 += ",MMessageItems.[Param2]=?";
                                SQL1 += ",MMessageItems.[Param3]=?";
                                SQL1 += ",MMessageItems.[Param4]=?";
                                SQL1 += ",MMessageItems.[Param5]=?";
                                SQL1 += ",MMessageItems.[dt]=#" + s1 + "#";
                                SQL1 += " WHERE ((MMessageItems.Compteur)=" + uti.compteur.ToString() + ");";

                                TVT.AjouteDebug("TVTMessageItem:" + SQL1);

                                OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                                myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = uti.name;
                                myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = uti.Param1;
                                myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = uti.Param2;
                                myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = uti.Param3;
                                myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = uti.Param4;
                                myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = uti.Param5;

                                myCommand1.Connection = cnx;
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }
                        }
                    }

                    // Deletes run only after every item in ldi has been written. An exception
                    // earlier skips them all.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTMessageItem uti = dashboard.ldiD[i];
                            OleDbCommand myCommand1 = new OleDbCommand("DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)="
                                + uti.compteur.ToString() + "));", cnx);

                            myCommand1.ExecuteNonQuery();
                            myCommand1.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The failure is not logged here, only stored in error, and result keeps the value
                // it had reached.
                this.error = ex.Message;
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + ms.ToString() + "ms");
            }
            return result;
        }

        /// <summary>
        /// Removes a single MMessageItems row by its key. An id that matches no row deletes
        /// nothing, and no error is raised.
        /// </summary>
        public void TVTMessageItemDelete(int id)
        {
            // Logged before the dispatch, so the call shows up in the debug log for every database
            // type.
            TVT.AjouteDebug("TVTMessageDelete id=" + id.ToString());


            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemDeleteCE(id);
                    return;
                case 2:
                    TVTMessageItemDeleteSQL(id);
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // The id is written into the text directly. The triple parentheses are
                    // Access's own style and do not change the condition.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id.ToString() + "));", cnx);

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageDelete error=" + error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + ms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Empties the MMessageItems table for every dashboard, not just one.
        /// </summary>
        public void TVTMessageItemClear()
        {
            TVT.AjouteDebug("TVTMessageClear");


            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemClearCE();
                    return;
                case 2:
                    TVTMessageItemClearSQL();
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // With no WHERE clause, every row in the table is removed.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM MMessageItems;", cnx);

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageItemClear error=" + error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageItemClear: duration of SQL: " + ms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes all items whose dashboard column equals the given message's compteur. That is
        /// the same number getTVTMessageItemList filters on. The message row itself is left alone.
        /// </summary>
        public void TVTMessageItemDeleteAll(TVTMessage dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemDeleteAllCE(dashboard);
                    return;
                case 2:
                    TVTMessageItemDeleteAllSQL(dashboard);
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // A null dashboard throws here, inside the try block, so the failure ends up
                    // in error.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM MMessageItems WHERE (((MMessageItems.dashboard)="
                        + dashboard.compteur.ToString() + "));", cnx);

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageDelete error=" + error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + ms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one message item as a new row, whatever compteur it holds, and then sets
        /// user.compteur to the generated key. If the insert fails, compteur keeps its old value.
        /// </summary>
        public void TVTMessageItemAdd(TVTMessageItem user)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemAddCE(user);
                    return;
                case 2:
                    TVTMessageItemAddSQL(user);
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // Seconds are dropped from dt, as in the update methods.
                    string s1 = user.dt.ToString("yyyy-MM-dd HH:mm");
                    string SQL1 = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    SQL1 += "'" + user.dashboard.ToString() + "',";
                    SQL1 += "'" + user.type.ToString() + "',";
                    SQL1 += "'" + user.mid.ToString() + "',";
                    SQL1 += "'" + user.order.ToString() + "',";
                    SQL1 += "?,";
                    SQL1 += "?,";
                    SQL1 += "?,";
                    SQL1 += "?,";
                    SQL1 += "?,";
                    SQL1 += "?,";
                    // The last value is the # date literal, so the statement lists eleven values
                    // for the eleven columns.
                    SQL1 += "#" + s1 + "#);";

                    TVT.AjouteDebug("TVTMessageItemAdd:" + user.name);

                    OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                    myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                    myCommand1.Connection = cnx;
                    myCommand1.ExecuteNonQuery();

                    SQL1 = "Select @@Identity";
                    myCommand1.CommandText = SQL1;
                    // Must follow the INSERT on the same connection for @@Identity to return this
                    // row's key.
                    user.compteur = (int)myCommand1.ExecuteScalar();

                    myCommand1.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + ms.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item in dashboard.ldi as a new row, whatever compteur each holds, and
        /// writes each generated key back. ldiD is not read.
        /// </summary>
        public void TVTMessageItemAddAll(TVTMessage dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTMessageItemAddAllCE(dashboard);
                    return;
                case 2:
                    TVTMessageItemAddAllSQL(dashboard);
                    return;
                default:
                    break;
            }

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                cnx = new OleDbConnection(myConnectionString);
                if (cnx != null)
                {
                    cnx.Open();
                    // No null or empty check is made. An empty list runs no statements, and a null
                    // list throws inside the try block, where the failure is stored in error.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTMessageItem user = dashboard.ldi[i];
                        string s1 = user.dt.ToString("yyyy-MM-dd HH:mm");
                        string SQL1 = "INSERT INTO MMessageItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                        SQL1 += "'" + user.dashboard.ToString() + "',";
                        SQL1 += "'" + user.type.ToString() + "',";
                        SQL1 += "'" + user.mid.ToString() + "',";
                        SQL1 += "'" + user.order.ToString() + "',";
                        SQL1 += "?,";
                        SQL1 += "?,";
                        SQL1 += "?,";
                        SQL1 += "?,";
                        SQL1 += "?,";
                        SQL1 += "?,";
                        SQL1 += "#" + s1 + "#);";

                        TVT.AjouteDebug("TVTMessageItemAdd:" + user.name);

                        OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                        myCommand1.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                        myCommand1.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                        myCommand1.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                        myCommand1.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                        myCommand1.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                        myCommand1.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;

                        myCommand1.Connection = cnx;
                        myCommand1.ExecuteNonQuery();

                        SQL1 = "Select @@Identity";
                        myCommand1.CommandText = SQL1;
                        // Items before a failing one already hold their new keys. The failing item
                        // and the ones after it keep their old compteur.
                        user.compteur = (int)myCommand1.ExecuteScalar();

                        myCommand1.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTMessageItemAdd: error: " + error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }
            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTMessageItemAdd: duration of SQL: " + ms.ToString() + "ms");
            }
        }


        /// <summary>
        /// Returns the message dashboards for a company, sorted by name. If the company has none,
        /// it first creates a single default "Master Level" dashboard, so a successful call never
        /// returns an empty list.
        /// </summary>
        public List<TVTMessage> getTVTMessageList(int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTMessageListCE(company_ID);
                case 2:
                    return getTVTMessageListSQL(company_ID);
                default:
                    break;
            }

            List<TVTMessage> ldi = new List<TVTMessage>();

            OleDbConnection cnx = null;

            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {

                // Both the read and the default insert below run on the read connection string.
                cnx = new OleDbConnection(myConnectionStringRead);
                if (cnx != null)
                {
                    cnx.Open();
                    // The ORDER BY sorts by name text, and company_ID is written into the text
                    // directly.
                    string SQL1 = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";
                    OleDbCommand myCommand1 = new OleDbCommand(SQL1);
                    myCommand1.Connection = cnx;

                    OleDbDataReader Reader1 = myCommand1.ExecuteReader();
                    while (Reader1.Read())
                    {
                        TVTMessage di = new TVTMessage();
                        // Ordinals 0 to 10 depend on the column order of MMessages. A NULL column
                        // leaves the field at TVTMessage's default.
                        if (!Reader1.IsDBNull(0)) di.compteur = Reader1.GetInt32(0);
                        if (!Reader1.IsDBNull(1)) di.company_ID = Reader1.GetInt32(1);
                        if (!Reader1.IsDBNull(2)) di.name = Reader1.GetString(2);
                        if (!Reader1.IsDBNull(3)) di.Bdds = Reader1.GetString(3);
                        if (!Reader1.IsDBNull(4)) di.level = Reader1.GetInt32(4);
                        if (!Reader1.IsDBNull(5)) di.Param1 = Reader1.GetString(5);
                        if (!Reader1.IsDBNull(6)) di.Param2 = Reader1.GetString(6);
                        if (!Reader1.IsDBNull(7)) di.Param3 = Reader1.GetString(7);
                        if (!Reader1.IsDBNull(8)) di.Param4 = Reader1.GetString(8);
                        if (!Reader1.IsDBNull(9)) di.Param5 = Reader1.GetString(9);
                        if (!Reader1.IsDBNull(10)) di.dirType = Reader1.GetInt32(10);

                        ldi.Add(di);
                    }
                    Reader1.Close();
                    Reader1.Dispose();
                    // Runs only when the company has no rows at all. If the read throws, control
                    // goes to catch and no default row is added.
                    if (ldi.Count == 0)
                    {
                        string SQL2 = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                        SQL2 += "?,";
                        // level is set to 0 and dirType to 1, as quoted literals. The object built
                        // below repeats these values so it matches the stored row.
                        SQL2 += "'0',";
                        SQL2 += "'1',";
                        SQL2 += "'" + company_ID.ToString() + "');";
                        myCommand1 = new OleDbCommand(SQL2);
                        // The name is bound to the single ? placeholder, with a declared size of
                        // 50.
                        myCommand1.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";
                        myCommand1.Connection = cnx;
                        myCommand1.ExecuteNonQuery();
                        SQL2 = "Select @@Identity";
                        myCommand1.CommandText = SQL2;
                        // Built by hand instead of being read back, so fields not set here (Bdds,
                        // Param1 to Param5) keep their constructor defaults.
                        TVTMessage di = new TVTMessage();
                        // @@Identity returns the key of the row just inserted on this connection
                        // and becomes the new dashboard's compteur.
                        di.compteur = (int)myCommand1.ExecuteScalar();
                        di.level = 0;
                        di.name = "Master Level";
                        di.dirType = 1;
                        di.company_ID = company_ID;
                        ldi.Add(di);
                        myCommand1.Dispose();

                    }
                }
            }
            catch (System.Exception ex)
            {
                // If the default insert fails, the list is returned empty and the reason is stored
                // in error.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (cnx != null)
                {
                    if (cnx.State == ConnectionState.Open) cnx.Close();
                    cnx.Dispose();
                }
            }

            if (TVT.traceDuration == true)
            {
                int ms = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + ms.ToString() + "ms");
            }

            return ldi;
        }
    }
}
