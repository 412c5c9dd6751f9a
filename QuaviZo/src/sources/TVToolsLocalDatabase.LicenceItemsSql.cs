/*
 * Stores licence items and message items, plus one dashboard record, in SQL Server through
 * ADO.NET, as part of the TVToolsLocalDatabase partial class. Each method opens its own
 * SqlConnection: the two list readers use myConnectionStringRead and every writer uses
 * myConnectionString. Each method runs parameterised commands and closes and disposes the
 * connection in finally. No exception leaves these methods: the message goes into the shared error
 * field, and some methods also pass it to AjouteDebugSQL, so callers just get an empty list, false
 * or nothing. Each INSERT is followed by SELECT @@Identity on the same connection, and the new key
 * is written into the object's compteur, which the batch methods later test to choose between
 * INSERT and UPDATE.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //----------------------------------------------------------------------
        public void TVTDashboardAddSQL(
                            QuaviZo.sources.TVTDashboard user,
                            int company_ID)
        {
            // Inserts one row into the Applications table for the given company and writes the
            // generated key back into user.compteur. If anything throws before that assignment,
            // compteur keeps its old value and only the error field shows that no row was added.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    // SqlCommand needs an open connection. If Open throws, the catch records the
                    // message, and finally skips Close because the state is not Open but still
                    // disposes the object.
                    conn.Open();

                    String SQL = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@name,@Bdds,@Level,@dirType,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    // A C# null as a parameter Value would leave the parameter unsupplied and make
                    // the command fail, so null strings are sent as empty strings and the row gets
                    // '' instead.
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    Command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds ?? "";
                    Command.Parameters.Add("@Level", SqlDbType.Int).Value = user.level;

                    Command.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;
                    // Size -1 declares NVARCHAR(MAX), so Param1 to Param5 are sent at full length,
                    // while name and Bdds are declared with 255 characters.
                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();

                    // The same command object is reused. Changing CommandText keeps the earlier
                    // parameters attached but unreferenced, and running on the same open
                    // connection means @@Identity reports the identity produced by the INSERT just
                    // executed.
                    SQL = "Select @@Identity";
                    Command.CommandText = SQL;
                    // @@Identity comes back as a numeric value that Convert.ToInt32 turns into the
                    // int key; for example, a new row with identity 42 leaves user.compteur equal
                    // to 42.
                    user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // Only the message is kept here, with no rethrow and no AjouteDebugSQL call, so a
                // caller must inspect error to learn that the insert did not happen.
                error = exp_1.Message;
            }
            finally
            {
                // Runs after success and failure alike: Close only when Open had succeeded,
                // Dispose whenever the object exists.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----
        //  FONCTIONS SUR LES TVTLicenceItem'S
        //----
        //----------------------------------------------------------------------
        public List<TVTLicenceItem> getTVTLicenceItemListSQL(
                            int dashboard,
                            int mode = 0,
                            String name = "")
        {
            // This list is returned on every path, so a failing query yields an empty list, or a
            // partly filled one if the error happens while rows are being read.
            List<TVTLicenceItem> List = new List<TVTLicenceItem>();

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();

                    // mode picks the query: 0 (the default) filters on level = dashboard, 1
                    // filters on name, and 2 returns every row. For example,
                    // getTVTLicenceItemListSQL(3, 1, "A") ignores the 3 and returns the rows named
                    // "A".
                    String SQL = "SELECT * FROM Licences WHERE ((Licences.level)=@dashboard);";
                    if (mode == 1)
                    {
                        SQL = "SELECT * FROM Licences WHERE ((Licences.name)=@name);";
                    }
                    if (mode == 2)
                    {
                        SQL = "SELECT * FROM Licences;";
                    }
                    SqlCommand Command = new SqlCommand(SQL);


                    Command.Connection = conn;
                    // Only the parameter that the chosen text uses is bound. With any other mode
                    // value the level query stays but @dashboard is not bound, so ExecuteReader
                    // throws, error is set and the list comes back empty.
                    if (mode == 0) Command.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;
                    if (mode == 1) Command.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = name ?? "";

                    SqlDataReader reader = Command.ExecuteReader();

                    while (reader.Read())
                    {
                        TVTLicenceItem user = new TVTLicenceItem();

                        // Columns are read by position from SELECT *, so the first six columns of
                        // Licences must be compteur, level, name, Param1, Param2, Param3 in that
                        // order; any further columns are ignored. A NULL column leaves the item's
                        // own default for that field.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.level = reader.GetInt32(1);


                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.Param1 = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.Param2 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) user.Param3 = reader.GetString(5);

                        // putArgument is called only after all six fields are filled, so it sees
                        // the values just read from this row.
                        user.putArgument();
                        List.Add(user);
                    }

                    // The reader is closed before the command and before finally closes the
                    // connection. If a row throws inside the loop these lines are skipped and only
                    // the connection cleanup in finally runs.
                    reader.Close();
                    reader.Dispose();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // The message is stored in error and also sent to AjouteDebugSQL with a prefix
                // naming the list method.
                error = exp_1.Message;
                AjouteDebugSQL("getTVTLicenceList: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }

            return List;
        }

        //----------------------------------------------------------------------
        public void TVTLicenceItemsUpdateSQL(
                            QuaviZo.sources.TVTLicenceItem user)
        {
            // Overwrites name and Param1 to Param3 of the Licences row whose Compteur equals
            // user.compteur. level is not written, so this method cannot move an item to another
            // level. When no row matches, the UPDATE affects nothing and no error is set.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String SQL = "UPDATE Licences SET Licences.[name]=@name,Licences.[Param1]=@Param1,Licences.[Param2]=@Param2,Licences.[Param3]=@Param3 WHERE ((Licences.Compteur)=@compteur);";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    // The key is the only link to the row; an item that was never inserted has
                    // compteur 0 and normally matches no row.
                    Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                error = exp_1.Message;
                // Failures are recorded in error and echoed to AjouteDebugSQL with a
                // TVTLicenceUpdate prefix.
                AjouteDebugSQL("TVTLicenceUpdate: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public bool TVTLicenceItemsUpdateAllSQL(
                                     QuaviZo.sources.TVTLicence dashboard)
        {
            // Saves a whole licence. Each item in ldi is inserted when its compteur is 0 and
            // updated otherwise, and then each item in ldiD is deleted by compteur. All statements
            // share one connection but run one by one, so a failure part way leaves the earlier
            // statements applied and skips the rest.
            SqlConnection conn = null;
            // ret becomes true only when at least one insert ran; updates and deletes never set
            // it. Example: ldi with compteurs 0, 5 and 7 returns true, while ldi with only 5 and 7
            // returns false even though two rows were updated.
            bool ret = false;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // A null or empty ldi skips the insert and update phase entirely but still
                    // lets the delete phase below run.
                    if (dashboard.ldi != null &&
                        dashboard.ldi.Count > 0)
                    {

                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldi[i];
                            // si compteur==0 => nouvel utilisateur
                            if (user.compteur == 0)
                            {
                                // This is the new-item branch. level is written only here, because
                                // the update branch below leaves the level column untouched.
                                String SQL =
                                    "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";


                                SqlCommand Command = new SqlCommand(SQL);

                                Command.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                                Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                                // Here the Param values are declared as 255-character NVarChar.
                                // SqlClient sends no more than Size characters of a string, while
                                // the update branch sends them at full length with Size -1.
                                Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 ?? "";
                                Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 ?? "";
                                Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 ?? "";
                                Command.Connection = conn;
                                Command.ExecuteNonQuery();

                                SQL = "Select @@Identity";
                                Command.CommandText = SQL;
                                // The new key is written into the very object held in ldi, so
                                // saving the same licence again takes the update branch for this
                                // item instead of inserting a duplicate.
                                user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                                Command.Dispose();
                                ret = true;
                            }
                            else
                            {
                                //----
                                //	update tbl
                                String SQL = "UPDATE Licences SET Licences.[name]=@name,Licences.[Param1]=@Param1,Licences.[Param2]=@Param2,Licences.[Param3]=@Param3 WHERE ((Licences.Compteur)=@compteur);";

                                // Existing items are matched on Compteur and get name and Param1
                                // to Param3 replaced, the same statement as
                                // TVTLicenceItemsUpdateSQL but run on the shared connection.
                                SqlCommand Command = new SqlCommand(SQL);

                                Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";


                                Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                                Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                                Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                                Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                                Command.Connection = conn;
                                Command.ExecuteNonQuery();
                                Command.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates. An item present in both ldi and
                    // ldiD is therefore first written and then removed.
                    if (dashboard.ldiD != null &&
                        dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLicenceItem user = dashboard.ldiD[i];
                            // Only compteur identifies the row to delete. An item in ldiD that
                            // still has compteur 0 removes nothing unless a row has that key.
                            String SQL = "DELETE FROM Licences WHERE (((Licences.compteur)=@compteur));";

                            SqlCommand Command = new SqlCommand(SQL);
                            Command.Connection = conn;
                            Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            Command.ExecuteNonQuery();
                            Command.Dispose();
                        }
                    }
                }
            } // Fin du Try
            catch (System.Exception exp_1)
            {
                error = exp_1.Message;
                // Records the failure and echoes it to AjouteDebugSQL. Rows written before the
                // failing statement stay in the table.
                AjouteDebugSQL("TVTLicenceItemsUpdateAllCE: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            // Returned after an exception too, so true still means some insert ran before the
            // failure.
            return ret;
        }

        //-------------------Bloc DataBase-------
        //----------------------------------------------------------------------
        public void TVTLicenceItemDeleteSQL(
                                    int id)
        {
            // Deletes the single Licences row whose compteur equals id. An unknown id affects no
            // rows and sets no error.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL = "DELETE FROM Licences WHERE (((Licences.compteur)=@id));";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    Command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // The failure goes only into error; unlike the update methods, nothing is sent to
                // AjouteDebugSQL.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public void TVTLicenceItemClearSQL()
        {
            // Empties the whole Licences table in one statement, for every level.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL = "DELETE FROM Licences;";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // A failure leaves the table as it was and is visible only through error.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public void TVTLicenceItemDeleteAllSQL(
                                    QuaviZo.sources.TVTLicence dashboard)
        {
            // Deletes every Licences row whose level equals dashboard.level. ldi and ldiD are not
            // consulted, so the in-memory items keep their compteur values even though their rows
            // are gone.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL = "DELETE FROM Licences WHERE (((Licences.level)=@level));";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    // Example: with dashboard.level = 3, every row at level 3 is removed and rows
                    // at other levels are kept.
                    Command.Parameters.Add("@level", SqlDbType.Int).Value = dashboard.level;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // Only the message is stored; the caller gets no other signal of failure.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public void TVTLicenceItemAddSQL(
                            QuaviZo.sources.TVTLicenceItem user)
        {
            // Inserts one item at its own level whatever its current compteur is, then overwrites
            // compteur with the new key. Calling it twice on the same object creates two rows.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String SQL = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                    // As in the batch insert, the Param values are declared with 255 characters
                    // here, while the update methods send them with Size -1.
                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 ?? "";
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 ?? "";
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 ?? "";
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();

                    SQL = "Select @@Identity";
                    Command.CommandText = SQL;
                    // The key is read on the same connection straight after the INSERT, before
                    // anything else can run on it.
                    user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // On failure compteur keeps its previous value, and error holds the reason.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public void TVTLicenceItemAddAllSQL(
                            QuaviZo.sources.TVTLicence dashboard)
        {
            // Inserts every item in ldi as a new row without checking compteur, and never looks at
            // ldiD. ldi is not checked for null, so a null list throws inside the try and only
            // sets error.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String SQL;
                    // Each item gets its own command on the shared connection. If one insert
                    // fails, the items before it are already stored with new keys and the items
                    // after it are skipped.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTLicenceItem user = dashboard.ldi[i];
                        //----
                        //	insert tbl
                        SQL =
                            "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (@level,@name,@Param1,@Param2,@Param3);";

                        SqlCommand Command = new SqlCommand(SQL);

                        Command.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                        Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                        Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1 ?? "";
                        Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2 ?? "";
                        Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3 ?? "";
                        Command.Connection = conn;
                        Command.ExecuteNonQuery();

                        SQL = "Select @@Identity";
                        Command.CommandText = SQL;
                        // The key is written back item by item, so after a partial failure only
                        // the items that were inserted carry a new compteur.
                        user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                        Command.Dispose();
                    }

                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // Nothing is sent to AjouteDebugSQL here, so error is the only record of a
                // failure.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //------------------------------------------------------------------------------
        //----
        //  FONCTIONS SUR LES TVTMessageItem'S
        //----
        //------------------------------------------------------------------------------
        //----------------------------------------------------------------------
        public List<TVTMessageItem> getTVTMessageItemListSQL(
                            int dashboard)
        {
            // Returned on every path; a failure yields an empty list, or a partial one if it
            // happens while rows are read.
            List<TVTMessageItem> List = new List<TVTMessageItem>();

            SqlConnection conn = null;
            // Traces the requested dashboard id through AjouteDebugSQL before any connection is
            // opened.
            AjouteDebugSQL("getTVTMessageItemListCE:" + dashboard.ToString());
            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    // Rows come back newest first by dt. In SQL Server NULLs sort as the lowest
                    // values, so rows without a dt end up last under DESC.
                    String SQL = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=@dashboard) ORDER BY MMessageItems.dt DESC;";

                    SqlCommand Command = new SqlCommand(SQL);

                    Command.Connection = conn;
                    Command.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;

                    SqlDataReader reader = Command.ExecuteReader();

                    while (reader.Read())
                    {
                        TVTMessageItem user = new TVTMessageItem();

                        // Columns are read by position, so MMessageItems must start with compteur,
                        // dashboard, type1, mid, order1, name, Param1 to Param5 and dt, in that
                        // order. A NULL in any of them leaves the item's default for that field.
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

                        List.Add(user);
                    }

                    reader.Close();
                    reader.Dispose();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                error = exp_1.Message;
                // Failures are recorded in error and echoed to AjouteDebugSQL, and the caller
                // receives whatever the list holds at that point.
                AjouteDebugSQL("getTVTMessageList: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }

            return List;
        }

        //----------------------------------------------------------------------
        public void TVTMessageItemsUpdateSQL(
                            QuaviZo.sources.TVTMessageItem user)
        {
            // Overwrites every column of the MMessageItems row whose Compteur equals user.compteur
            // except dashboard, so this method cannot move an item to another dashboard. A key
            // with no matching row changes nothing.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    String SQL;
                    conn.Open();
                    SQL = "UPDATE MMessageItems SET MMessageItems.[name]=@name," +
                        "MMessageItems.[type1]=@type1,MMessageItems.[mid]=@mid,MMessageItems.[order1]=@order1," +
                        "MMessageItems.[Param1]=@Param1,MMessageItems.[Param2]=@Param2,MMessageItems.[Param3]=@Param3,MMessageItems.[Param4]=@Param4,MMessageItems.[Param5]=@Param5," +
                        "MMessageItems.[dt]=@maDate WHERE ((MMessageItems.Compteur)=@compteur);";
                    // Writes the SQL text to AjouteDebugSQL; the parameter values are not part of
                    // the logged string.
                    AjouteDebugSQL("TVTMessageItemUpdate:" + SQL);
                    SqlCommand Command = new SqlCommand(SQL);

                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    // The parameters are named @type1 and @order1 here but @type and @order in the
                    // batch method; both feed the columns type1 and order1 from user.type and
                    // user.order.
                    Command.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    Command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    Command.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;

                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

                    // SqlDbType.DateTime covers only years 1753 to 9999, so a dt outside that
                    // range, such as DateTime.MinValue, makes the command fail and leaves the row
                    // unchanged.
                    Command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                    Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();
                    Command.Dispose();

                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                error = exp_1.Message;
                // Failures are recorded in error and echoed with a TVTMessageUpdate prefix.
                AjouteDebugSQL("TVTMessageUpdate: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public bool TVTMessageItemsUpdateAllSQL(
                                     QuaviZo.sources.TVTMessage message)
        {
            // Saves a whole message in the same way as the licence batch: items in ldi with
            // compteur 0 are inserted and the others updated, then items in ldiD are deleted. ret
            // is true only if at least one insert ran, and statements completed before a failure
            // stay applied.
            SqlConnection conn = null;
            bool ret = false;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL;

                    if (message.ldi != null &&
                        message.ldi.Count > 0)
                    {

                        for (int i = 0; i < message.ldi.Count; i++)
                        {
                            TVTMessageItem user = message.ldi[i];
                            // si compteur==0 => nouvel utilisateur
                            if (user.compteur == 0)
                            {
                                 // The dashboard value comes from each item, not from the message.
                                 // TVTMessageItemDeleteAllSQL matches the dashboard column against
                                 // message.compteur, so items must carry that number to be removed
                                 // by it.
                                 SQL =
                                    "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";
                                    

                                
                                SqlCommand Command = new SqlCommand(SQL);

                                Command.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                                Command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                                Command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                Command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                                Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                                Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                                Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                                Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                                Command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                                Command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

                                // The dt range limit of SqlDbType.DateTime applies here too; an
                                // out-of-range date fails this insert and stops the remaining
                                // items.
                                Command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                                Command.Connection = conn;
                                Command.ExecuteNonQuery();

                                SQL = "Select @@Identity";
                                Command.CommandText = SQL;
                                // The new key goes back into the item held in message.ldi, so the
                                // next save of the same message updates it instead of inserting it
                                // again.
                                user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                                Command.Dispose();
                                ret = true;
                            }
                            else
                            {
                                //----
                                //	update tbl
                                SQL = "UPDATE MMessageItems SET MMessageItems.[name]=@name," +
                                    "MMessageItems.[type1]=@type,MMessageItems.[mid]=@mid,MMessageItems.[order1]=@order," +
                                    "MMessageItems.[Param1]=@Param1,MMessageItems.[Param2]=@Param2,MMessageItems.[Param3]=@Param3,MMessageItems.[Param4]=@Param4,MMessageItems.[Param5]=@Param5," +
                                    "MMessageItems.[dt]=@maDate WHERE ((MMessageItems.Compteur)=@compteur);";
                                // Each update writes its SQL text to AjouteDebugSQL, once per
                                // existing item.
                                AjouteDebugSQL("TVTMessageItemUpdate:" + SQL);
                                SqlCommand Command = new SqlCommand(SQL);

                                Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                                Command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                                Command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                Command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;


                                Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                                Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                                Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                                Command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                                Command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

                                Command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                                Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                                Command.Connection = conn;
                                Command.ExecuteNonQuery();
                                Command.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates, so an item listed in both ldi
                    // and ldiD ends up removed.
                    if (message.ldiD != null &&
                        message.ldiD.Count > 0)
                    {
                        for (int i = 0; i < message.ldiD.Count; i++)
                        {
                            TVTMessageItem user = message.ldiD[i];
                            // Rows are deleted by compteur alone; an item in ldiD that still has
                            // compteur 0 normally matches nothing.
                            SQL = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@compteur));";

                            SqlCommand Command = new SqlCommand(SQL);
                            Command.Connection = conn;
                            Command.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            Command.ExecuteNonQuery();
                            Command.Dispose();
                        }
                    }
                }
            } // Fin du Try
            catch (System.Exception exp_1)
            {
                error = exp_1.Message;
                // Records the failure and echoes it to AjouteDebugSQL; statements executed before
                // it are not undone.
                AjouteDebugSQL("TVTMessageItemsUpdateAllCE: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
            // Returned after an exception too, reflecting only the inserts that ran before it.
            return ret;
        }

        //-------------------Bloc DataBase-------
        //----------------------------------------------------------------------
        public void TVTMessageItemDeleteSQL(
                                    int id)
        {
            // Deletes the single MMessageItems row whose compteur equals id; an unknown id changes
            // nothing and sets no error.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@id));";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    Command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // Only error records a failure here.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }


        //----------------------------------------------------------------------
        public void TVTMessageItemClearSQL()
        {
            // Empties MMessageItems completely, for every dashboard.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    String SQL = "DELETE FROM MMessageItems;";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // A failure leaves the table as it was and is reported only through error.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        //----------------------------------------------------------------------
        public void TVTMessageItemDeleteAllSQL(
                                    QuaviZo.sources.TVTMessage message)
        {
            // Removes all item rows of one message in a single statement.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // Matches the dashboard column against message.compteur, whatever the
                    // parameter is named. ldi and ldiD are not looked at.
                    String SQL = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=@compteur));";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Connection = conn;
                    // Example: with message.compteur = 9, every row whose dashboard column is 9 is
                    // deleted.
                    Command.Parameters.Add("@compteur", SqlDbType.Int).Value = message.compteur;
                    Command.ExecuteNonQuery();
                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // Only the message is kept; no debug trace is written.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
        //----------------------------------------------------------------------
        public void TVTMessageItemAddSQL(
                            QuaviZo.sources.TVTMessageItem user)
        {
            // Inserts one message item at its own dashboard whatever its current compteur is, then
            // stores the new key in compteur, so two calls on the same object create two rows.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String SQL =
                                    "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (@dashboard,@type,@mid,@order,@name,@Param1,@Param2,@Param3,@Param4,@Param5,@maDate);";

                    SqlCommand Command = new SqlCommand(SQL);
                    Command.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                    Command.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    Command.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    Command.Parameters.Add("@order", SqlDbType.Int).Value = user.order;

                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";

                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";

                    // Subject to the same DateTime range as the update: a dt before 1753 makes the
                    // insert fail before any key is read.
                    Command.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    Command.Connection = conn;
                    Command.ExecuteNonQuery();

                    SQL = "Select @@Identity";
                    Command.CommandText = SQL;
                    // The identity is read on the same connection right after the INSERT and
                    // converted to the int key.
                    user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                    Command.Dispose();
                }

            } // Fin du Try
            catch (System.Exception exp_1)
            {
                // On failure compteur keeps its previous value and error holds the reason; nothing
                // is sent to AjouteDebugSQL.
                error = exp_1.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }
    }

}
