/*
 * Stores dashboards (rows of the Applications table) and their items (rows of ApplicationItems)
 * through OLE DB, and reads dashboards and licence rows back. Every public method first checks
 * TELREVEX.typeDB and hands the whole call to a CE or SQL Server counterpart, so the OLE DB code
 * here runs only for any other backend value. Each OLE DB path opens its own connection from
 * myConnectionString, or myConnectionStringRead for the two list readers, runs its commands, and
 * on an exception stores the message in the shared error field instead of throwing. Items point to
 * their dashboard through their dashboard column, which holds the dashboard's compteur, and
 * dashboards form a tree in which level holds the parent dashboard's compteur. When
 * TELREVEX.traceDuration is set, each method logs how many milliseconds it took.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /////////////////////////////////////////////
        public bool TELREVEXDashboardItemsUpdateAll(TELREVEXDashboard dashboard)
        {
            // The dashboard row itself is saved before the backend branch, so CE, SQL Server and
            // OLE DB all get the dashboard update. That call does its own backend dispatch and
            // opens its own connection, so it has already finished before any item is written.
            TELREVEXDashboardUpdate(dashboard);

            // For CE and SQL Server, the item work and the returned flag come entirely from the
            // backend-specific method, and none of the OLE DB code below runs.
            if (TELREVEX.typeDB == TVTACCESS.CE) return TVTDashboardItemsUpdateAllCE(dashboard);
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) return TELREVEXDashboardItemsUpdateAllSQL(dashboard);

            // Becomes true only when at least one item is inserted. Updates of existing items and
            // deletions leave it false, so the caller can tell whether new compteur keys were
            // assigned to items in ldi.
            bool flagUpate = false;

            OleDbConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so a TickCount that has become
            // negative, for example -5, is read as 2147483643. The end time is masked the same way
            // before the two values are subtracted.
            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                // One connection serves every insert, update and delete of this call. No
                // transaction wraps them, so an exception part-way through leaves the statements
                // that already ran applied in the database.
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // A null or empty ldi skips straight to the deletion list, and the method then
                    // returns false.
                    if (dashboard.ldi != null && dashboard.ldi.Count>0) { 
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldi[i];

                            string requeteSQL;
                            OleDbCommand myCommand;

                            // compteur is the row's autonumber key. The value 0 marks an item that
                            // has never been stored, so it is inserted and then given its new key.
                            // Any other value is treated as an existing row and updated in place.
                            if (user.compteur == 0)
                            {

                                // The values dashboard, type, mid and order are written into the
                                // text as quoted literals. name and the five Param fields go
                                // through the six ? placeholders that follow, in that order,
                                // matching the column list in which name comes fifth.
                                requeteSQL = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                                requeteSQL = requeteSQL + "'" + user.dashboard.ToString() + "',";
                                requeteSQL = requeteSQL + "'" + user.type.ToString() + "',";
                                requeteSQL = requeteSQL + "'" + user.mid.ToString() + "',";
                                requeteSQL = requeteSQL + "'" + user.order.ToString() + "',";

                                //Param
                                requeteSQL = requeteSQL + "?,";
                                requeteSQL = requeteSQL + "?,";
                                requeteSQL = requeteSQL + "?,";
                                requeteSQL = requeteSQL + "?,";
                                requeteSQL = requeteSQL + "?,";
                                requeteSQL = requeteSQL + "?);";

                                // Only the item name is logged for an insert. The update branch
                                // logs the whole statement text.
                                TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd:" + user.name);

                                myCommand = new OleDbCommand(requeteSQL);

                                //Param
                                myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;

                                myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                                myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                                myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // The same command and connection are reused on purpose.
                                // @@Identity returns the last autonumber generated on this
                                // connection, which is the row just inserted. Writing that key
                                // back into the item makes the next save of the same item take the
                                // update branch instead of inserting it again.
                                requeteSQL = "Select @@Identity";
                                myCommand.CommandText = requeteSQL;
                                user.compteur = (Int32)myCommand.ExecuteScalar();

                                myCommand.Dispose();

                                flagUpate = true;

                            }
                            else
                            {
                                // The update mirrors the insert. name and Param1 to Param5 are
                                // bound as parameters, type, mid and order are embedded as quoted
                                // text, and the row is matched on its Compteur key. If no row has
                                // that key, the statement matches nothing and nothing changes.
                                requeteSQL = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                                requeteSQL = requeteSQL + ",ApplicationItems.[type]='" + user.type.ToString() + "'";
                                requeteSQL = requeteSQL + ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                                requeteSQL = requeteSQL + ",ApplicationItems.[order]='" + user.order.ToString() + "'";

                                //Param
                                requeteSQL = requeteSQL + ",ApplicationItems.[Param1]=?";
                                requeteSQL = requeteSQL + ",ApplicationItems.[Param2]=?";
                                requeteSQL = requeteSQL + ",ApplicationItems.[Param3]=?";
                                requeteSQL = requeteSQL + ",ApplicationItems.[Param4]=?";
                                requeteSQL = requeteSQL + ",ApplicationItems.[Param5]=?";

                                requeteSQL = requeteSQL + " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";

                                // The logged text still shows ? where the parameter values will be
                                // bound.
                                TELREVEX.AjouteDebug("TELREVEXDashboardItem:" + requeteSQL);

                                myCommand = new OleDbCommand(requeteSQL);

                                //Param
                                myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;

                                myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                                myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                                myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
                            }
                        }
                    }

                    // ldiD holds items that have been removed from the dashboard. Each one is
                    // deleted by its compteur, and this happens only after every item in ldi has
                    // been inserted or updated.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0) { 
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldiD[i];

                            OleDbCommand myCommand;

                            // This deletes the single ApplicationItems row whose compteur equals
                            // the item's key. The key is embedded as an unquoted number.
                            string requeteSQL = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + user.compteur.ToString() + "));";

                            myCommand = new OleDbCommand(requeteSQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Only the message is kept and nothing is logged. The method then returns
                // flagUpate as it stood when the exception occurred, so inserts that finished
                // before the failure still count.
                this.error = ex.Message;
            }
            finally
            {
                // The State check covers the case where Open itself threw. The connection then
                // exists but is not open, and it still has to be disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                // The elapsed time includes the dashboard update, opening the connection, every
                // statement and the cleanup. For example, a masked start of 1000 and a masked end
                // of 1250 gives 250 ms.
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + td.ToString() + "ms");
            }

            return flagUpate;
        }

        /////////////////////////////////////////////
        public void TELREVEXDashboardItemDelete(int id)
        {
            // The log line is written before the backend dispatch, so the id appears in the debug
            // output whichever backend handles the delete.
            TELREVEX.AjouteDebug("TELREVEXDashboardDelete id=" + id.ToString());

            // Each backend-specific delete returns immediately, so the OLE DB connection below is
            // never opened for CE or SQL Server.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TVTDashboardItemDeleteCE(id); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardItemDeleteSQL(id); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    OleDbCommand myCommand;

                    // This removes the one ApplicationItems row whose compteur equals id. An id
                    // with no matching row runs without effect and without an error.
                    string requeteSQL = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));";

                    myCommand = new OleDbCommand(requeteSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                 }
            }
            catch (Exception ex)
            {
                // Unlike the update methods, the delete methods also log the failure. The caller
                // still sees no exception.
                this.error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete error=" + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + td.ToString() + "ms");
            }


        }


        /////////////////////////////////////////////
        public void TELREVEXDashboardItemDeleteAll(TELREVEXDashboard dashboard)
        {
            // The CE and SQL Server variants receive the whole dashboard object. The OLE DB path
            // below uses only its compteur.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TVTDashboardItemDeleteAllCE(dashboard); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardItemDeleteAllSQL(dashboard); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    OleDbCommand myCommand;

                    // This removes every item that belongs to the dashboard by matching the item's
                    // dashboard column against the dashboard's compteur. The Applications row and
                    // the in-memory ldi list are left untouched, so a caller that keeps using ldi
                    // still holds items whose rows are gone.
                    string requeteSQL = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));";

                    myCommand = new OleDbCommand(requeteSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete error=" + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + td.ToString() + "ms");
            }


        }

        //////////////////////////////////////////
        public void TELREVEXDashboardItemAdd(TELREVEXDashboardItem user)
        {
            // Dispatch happens before any timing or logging, so the CE and SQL Server paths write
            // none of this method's debug lines.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TVTDashboardItemAddCE(user); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardItemAddSQL(user); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The layout is the same as the insert branch of
                    // TELREVEXDashboardItemsUpdateAll: four quoted literals, then six placeholders
                    // for name and Param1 to Param5.
                    string requeteSQL = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    requeteSQL = requeteSQL + "'"+user.dashboard.ToString() + "',";
                    requeteSQL = requeteSQL + "'"+ user.type.ToString() + "',";
                    requeteSQL = requeteSQL + "'"+ user.mid.ToString() + "',";
                    requeteSQL = requeteSQL + "'"+ user.order.ToString() + "',";

                    //Param
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?);";

                    TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd:" + user.name);

                    OleDbCommand myCommand = new OleDbCommand(requeteSQL);

                    //Param
                    myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;

                    myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The identity must be read on this same connection right after the insert, so
                    // that the returned key belongs to this row. The key is stored in
                    // user.compteur.
                    requeteSQL = "Select @@Identity";
                    myCommand.CommandText = requeteSQL;
                    user.compteur = (Int32)myCommand.ExecuteScalar();

                    myCommand.Dispose();


                }
            }
            catch (Exception ex)
            {
                // If the insert or the identity query fails, user.compteur keeps whatever value it
                // had before the call.
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd: error: "+ error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd: duration of SQL: " + td.ToString() + "ms");
            }

        }

        //////////////////////////////////////////
        public void TELREVEXDashboardItemAddAll(TELREVEXDashboard dashboard)
        {
            // The CE and SQL Server variants take over the whole list. The OLE DB loop below runs
            // only for other backends.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TELREVEXDashboardItemAddAllCE(dashboard); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardItemAddAllSQL(dashboard); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Unlike TELREVEXDashboardItemsUpdateAll, every item in ldi is inserted
                    // whatever its current compteur, so an item that already has a key gets a
                    // second row and a new key. If ldi is null, the exception is caught below and
                    // only sets error.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TELREVEXDashboardItem user = dashboard.ldi[i];

                        string requeteSQL = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                        requeteSQL = requeteSQL + "'" + user.dashboard.ToString() + "',";
                        requeteSQL = requeteSQL + "'" + user.type.ToString() + "',";
                        requeteSQL = requeteSQL + "'" + user.mid.ToString() + "',";
                        requeteSQL = requeteSQL + "'" + user.order.ToString() + "',";

                        //Param
                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "?);";

                        TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd:" + user.name);

                        OleDbCommand myCommand = new OleDbCommand(requeteSQL);

                        //Param
                        myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;

                        myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // Each iteration reads its identity right after its own insert, before the
                        // next insert changes @@Identity on the connection.
                        requeteSQL = "Select @@Identity";
                        myCommand.CommandText = requeteSQL;
                        user.compteur = (Int32)myCommand.ExecuteScalar();

                        myCommand.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                // Inserts that finished before the failure stay in the database and keep their new
                // keys. The failing item and the items after it keep their old compteur.
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd: error: " + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardItemAdd: duration of SQL: " + td.ToString() + "ms");
            }

        }



        ////////////////////////////////////////
        public List<TELREVEXDashboard> getTELREVEXDashboardList(int company_ID)
        {
            // The CE and SQL Server variants build and return their own lists. Nothing below runs
            // for them.
            if (TELREVEX.typeDB == TVTACCESS.CE) return (this.getTELREVEXDashboardListCE(company_ID));
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) return (this.getTELREVEXDashboardListSQL(company_ID));

            List <TELREVEXDashboard> ludb = new List<TELREVEXDashboard>();

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                // The read connection string is used here, and that same connection also runs the
                // default insert further down when the company has no dashboards.
                myConnection = new OleDbConnection(myConnectionStringRead);

                // On charge les Applications
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the dashboards of the given company are loaded, sorted by name.
                    // company_ID is embedded as an unquoted number.
                    string requeteSQL ="SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";

                    OleDbCommand myCommand = new OleDbCommand(requeteSQL);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position, so this mapping depends on the
                        // Applications column order: compteur, company_ID, name, Bdds, level,
                        // Param1 to Param5, dirType. A NULL column leaves the matching field at
                        // its default value.
                        TELREVEXDashboard user = new TELREVEXDashboard();

                        if (!myReader.IsDBNull(0)) 
                            user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            user.company_ID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            user.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            user.Bdds = myReader.GetString(3);

                        if (!myReader.IsDBNull(4))
                            user.level = myReader.GetInt32(4);

                        if (!myReader.IsDBNull(5))
                            user.Param1 = myReader.GetString(5);
                        if (!myReader.IsDBNull(6))
                            user.Param2 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            user.Param3 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            user.Param4 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            user.Param5 = myReader.GetString(9);

                        if (!myReader.IsDBNull(10))
                            user.dirType = myReader.GetInt32(10);

                        ludb.Add(user);

                    }
                    // The reader must be closed before the same connection can run the insert
                    // below, because an open data reader occupies the connection.
                    myReader.Close();
                    myReader.Dispose();

                    // A company with no dashboards gets a root row created the first time its list
                    // is loaded. The row is named "Master Level", has level 0 (no parent) and
                    // dirType 1 (a directory). As a result, a successful call never returns an
                    // empty list.
                    if (ludb.Count == 0) {
                        requeteSQL = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";

                        requeteSQL = requeteSQL + "?,";
                        requeteSQL = requeteSQL + "'0',";
                        requeteSQL = requeteSQL + "'1',";
                        requeteSQL = requeteSQL + "'" + company_ID.ToString() + "');";

                        myCommand = new OleDbCommand(requeteSQL);

                        // The name is the only bound parameter here and is declared as Char of
                        // length 50. level, dirType and company_ID are written as quoted literals.
                        myCommand.Parameters.Add("@name", OleDbType.Char, (int)50).Value = "Master Level";

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        requeteSQL = "Select @@Identity";
                        myCommand.CommandText = requeteSQL;

                        // The in-memory object gets the same values as the inserted row plus its
                        // new key, so the caller does not have to reload the list. Bdds and the
                        // Param fields stay at their defaults.
                        TELREVEXDashboard user = new TELREVEXDashboard();
                        user.compteur = (Int32)myCommand.ExecuteScalar();
                        user.level = 0;
                        user.name = "Master Level";
                        user.dirType = 1;
                        user.company_ID =company_ID;

                        ludb.Add(user);

                        myCommand.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                // After a failure, the returned list holds only the rows that were read before the
                // exception, which can be none.
                this.error = ex.Message;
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + td.ToString() + "ms");
            }


            return (ludb);
        }


        /////////////////////////////////////////////
        public void TELREVEXDashboardUpdate(TELREVEXDashboard user)
        {
            // Because TELREVEXDashboardItemsUpdateAll calls this method first, this dispatch also
            // decides where the dashboard row of a bulk item save is written.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TELREVEXDashboardUpdateCE(user); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardUpdateSQL(user); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // name and Bdds are bound parameters, level and dirType are embedded as quoted
                    // text, and Param1 to Param5 are bound parameters again. company_ID is not
                    // part of the SET list, so this update never moves a dashboard to another
                    // company.
                    string requeteSQL = "UPDATE Applications SET Applications.[name]=?,Applications.[Bdds]=?";
                    requeteSQL = requeteSQL + ",Applications.[Level]='" + user.level.ToString() + "'";
                    requeteSQL = requeteSQL + ",Applications.[dirType]='" + user.dirType.ToString() + "'";

                    //Param
                    requeteSQL = requeteSQL + ",Applications.[Param1]=?";
                    requeteSQL = requeteSQL + ",Applications.[Param2]=?";
                    requeteSQL = requeteSQL + ",Applications.[Param3]=?";
                    requeteSQL = requeteSQL + ",Applications.[Param4]=?";
                    requeteSQL = requeteSQL + ",Applications.[Param5]=?";

                    // The row is matched on the dashboard's compteur. A compteur of 0, for a
                    // dashboard that was never added, matches no stored row.
                    requeteSQL = requeteSQL + " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + ");";

                    TELREVEX.AjouteDebug("TELREVEXDashboard:" + requeteSQL);

                    OleDbCommand myCommand = new OleDbCommand(requeteSQL);

                    //Param
                    myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", OleDbType.Char, (int)255).Value = user.Bdds;

                    myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The failure is stored but not logged. This also applies when the method is
                // called from TELREVEXDashboardItemsUpdateAll, which then goes on to save the
                // items anyway.
                this.error = ex.Message;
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + td.ToString() + "ms");
            }

        }

        /////////////////////////////////////////
        public void TELREVEXDashboardDelete1(ref OleDbConnection myConnection,int id,int dirType)
        {
            // The keys of the children are collected first and deleted afterwards, because the
            // reader has to be closed before any further command runs on the connection.
            List<int> ldel = new List<int>();

            //Si c'est un directory, on supprime d'abord les enfants
            if (dirType == 1) { 
                string requeteSQL = "SELECT * FROM Applications WHERE ((Applications.level)=" + id.ToString() + ");";

                OleDbCommand myCommand = new OleDbCommand(requeteSQL);
                myCommand.Connection = myConnection;

                OleDbDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // A NULL or zero key is skipped. A recursive call with id 0 would otherwise
                    // select every top-level row, because those rows have level 0.
                    int cpt = 0;

                    if (!myReader.IsDBNull(0))
                        cpt = myReader.GetInt32(0);
                    if (cpt != 0)
                        ldel.Add(cpt);

                }
                // The reader is closed before recursing, because each nested call runs its own
                // commands on this same connection.
                myReader.Close();
                myReader.Dispose();

                // Each child receives the parent's dirType, which is 1 here, so every descendant
                // is treated as a directory and queried for its own children, and a leaf simply
                // finds none. For example, deleting 5, whose child is 8, whose child is 12,
                // removes 12, then 8, then 5.
                for (int i = 0; i < ldel.Count; i++)
                {
                    TELREVEXDashboardDelete1(ref myConnection, ldel[i], dirType);
                }

            }

            // Items are deleted before their dashboard row, and children before their parent. When
            // all statements succeed, no item or child row is left pointing at a deleted
            // dashboard.
            string requeteSQLDel = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id.ToString() + "));";

            OleDbCommand myCommandDel = new OleDbCommand(requeteSQLDel);
            myCommandDel.Connection = myConnection;
            myCommandDel.ExecuteNonQuery();
            myCommandDel.Dispose();

            // Only now is the Applications row itself removed, matched on its compteur.
            requeteSQLDel = "DELETE * FROM Applications WHERE (((Applications.compteur)=" + id.ToString() + "));";

            myCommandDel = new OleDbCommand(requeteSQLDel);
            myCommandDel.Connection = myConnection;
            myCommandDel.ExecuteNonQuery();
            myCommandDel.Dispose();

        }

        /////////////////////////////////////////////
        public void TELREVEXDashboardDelete(int id,int dirType)
        {
            TELREVEX.AjouteDebug("TELREVEXDashboardDelete id=" + id.ToString());

            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TELREVEXDashboardDeleteCE(id, dirType); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TELREVEXDashboardDeleteSQL(id, dirType); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The whole tree is deleted over this single connection. If a statement
                    // throws, the rows already deleted stay deleted and the rest of the tree
                    // remains.
                    TELREVEXDashboardDelete1(ref myConnection, id, dirType);

                }
            }
            catch (Exception ex)
            {
                // Errors from any depth of the recursion arrive here, because
                // TELREVEXDashboardDelete1 has no handler of its own.
                this.error=ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete error=" + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + td.ToString() + "ms");
            }


        }

        //////////////////////////////////////////
        public void TELREVEXDashboardAdd(TELREVEXDashboard user,int company_ID)
        {
            // The SQL Server path goes to a method with a differently prefixed name. Callers see
            // no difference, because only user.compteur is expected to change.
            if (TELREVEX.typeDB == TVTACCESS.CE) { this.TELREVEXDashboardAddCE(user,company_ID); return; }
            if (TELREVEX.typeDB == TVTACCESS.SQLSERVER) { this.TVTDashboardAddSQL(user, company_ID); return; }

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID, level and dirType are quoted literals. name, Bdds and Param1 to
                    // Param5 fill the seven ? placeholders, in that order.
                    string requeteSQL = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    requeteSQL = requeteSQL + "'" + company_ID.ToString() + "',";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "'" + user.level.ToString() + "',";
                    requeteSQL = requeteSQL + "'" + user.dirType.ToString() + "',";

                    //Param
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?,";
                    requeteSQL = requeteSQL + "?);";

                    TELREVEX.AjouteDebug("TELREVEXDashboardAdd:" + user.name);

                    OleDbCommand myCommand = new OleDbCommand(requeteSQL);

                    //Param
                    myCommand.Parameters.Add("@name", OleDbType.Char, (int)255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", OleDbType.Char, (int)255).Value = user.Bdds;

                    myCommand.Parameters.Add("@Param1", OleDbType.Char, (int)4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", OleDbType.Char, (int)4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", OleDbType.Char, (int)4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", OleDbType.Char, (int)4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", OleDbType.Char, (int)4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The new key is read on the same connection and written into user.compteur,
                    // so a later TELREVEXDashboardUpdate can find this row.
                    requeteSQL = "Select @@Identity";
                    myCommand.CommandText = requeteSQL;
                    user.compteur = (Int32)myCommand.ExecuteScalar();

                    myCommand.Dispose();


                }
            }
            catch (Exception ex)
            {
                // If the insert or the identity read fails, user.compteur keeps its earlier value,
                // and the failure is both stored and logged.
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: error: " + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + td.ToString() + "ms");
            }

        }


        //////////////////////////////////////////
        public List<TELREVEXLicenceItem> getTELREVEXLicenceItemList(int dashboard)
        {
            // Here the backend is tested against the numbers 1 and 2. The second branch calls the
            // SQL variant with two further fixed arguments.
            if (TELREVEX.typeDB == 1) return (this.getTELREVEXLicenceItemListCE(dashboard));
            if (TELREVEX.typeDB == 2) return (this.getTVTLicenceItemListSQL(dashboard,0,""));

            List<TELREVEXLicenceItem> ludb = new List<TELREVEXLicenceItem>();

            OleDbConnection myConnection = null;

            int tz = Environment.TickCount & Int32.MaxValue;

            try
            {
                // Like the dashboard list, this reader uses the read connection string, but it
                // never writes.
                myConnection = new OleDbConnection(myConnectionStringRead);

                // On charge les Licences
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Licence rows are selected by their level column matching the dashboard
                    // parameter. There is no ORDER BY, so the rows come back in whatever order the
                    // provider returns them.
                    string requeteSQL = "SELECT * FROM Licences WHERE ((Licences.level)=" + dashboard.ToString() + ");";

                    OleDbCommand myCommand = new OleDbCommand(requeteSQL);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position: compteur, level, name, then Param1 to
                        // Param3. Only three Param columns are read for licences, and a NULL
                        // column leaves the field at its default.
                        TELREVEXLicenceItem user = new TELREVEXLicenceItem();

                        if (!myReader.IsDBNull(0))
                            user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            user.level = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            user.name = myReader.GetString(2);

                        if (!myReader.IsDBNull(3))
                            user.Param1 = myReader.GetString(3);
                        if (!myReader.IsDBNull(4))
                            user.Param2 = myReader.GetString(4);
                        if (!myReader.IsDBNull(5))
                            user.Param3 = myReader.GetString(5);

                        ludb.Add(user);

                    }
                    myReader.Close();
                    myReader.Dispose();


                }
            }
            catch (Exception ex)
            {
                // After a failure, the list returned holds the licences read before the exception,
                // which can be none.
                this.error = ex.Message;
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
                int td = (Environment.TickCount & Int32.MaxValue) - tz;
                TELREVEX.AjouteDebug("getTELREVEXLicenceList: duration of SQL: " + td.ToString() + "ms");
            }

            return (ludb);
        }



    }

}
