/*
 * Stores message records (MMessages) and the items attached to them (MMessageItems) in a local SQL
 * Server Compact database, as part of the TVToolsLocalDatabase partial class. Every public method
 * opens its own SqlCeConnection from a connection string field, runs its statements, and closes
 * and disposes the connection in a finally block. Errors are not thrown to the caller: the message
 * text goes into the shared error field, and some methods also write it to TVT.AjouteDebug.
 * Inserts read back the new key with Select @@Identity on the same connection and store it in
 * compteur, which later updates and deletes use as the row key. When TVT.traceDuration is set,
 * each method logs how long its SQL work took.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // MESSAGE BEGIN *************************************

        // TVT Message Items
        public Boolean TVTMessageItemsUpdateAllCE(TVTMessage dashboard)
        {
            // Saves the state of one message's item lists in one pass on one connection. Items in
            // ldi whose compteur is 0 are inserted and then get their new key; the others are
            // updated by key. Every item in ldiD is then deleted by key. Returns true when at
            // least one insert happened, so the caller knows keys were assigned.
            SqlCeConnection conn = null;

            // Masking with Int32.MaxValue clears the sign bit, so the tick count is never negative
            // even after TickCount itself rolls over to negative values.
            int startTick = Environment.TickCount & Int32.MaxValue;

            // Stays false unless an insert runs. If an exception stops the loop partway, inserts
            // made before it are still counted here and remain in the table.
            Boolean flagCompteurChange = false;
            try
            {
                // A new connection is created for every call. Nothing is kept open between
                // methods, and no transaction is used, so each statement commits on its own.
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // A null or empty ldi skips the insert/update pass but still goes on to the
                    // delete pass below.
                    if (dashboard.ldi != null)
                    {
                        if (dashboard.ldi.Count > 0)
                        {
                            for (int i = 0; i < dashboard.ldi.Count; i++)
                            {
                                TVTMessageItem it = (TVTMessageItem)dashboard.ldi[i];

                                string sqlstatement;
                                // The date is written into the SQL text with minute precision, so
                                // seconds and anything smaller are not stored.
                                string date = it.dt.ToString("yyyy-MM-dd HH:mm");
                                // A compteur of 0 means the item has no row in the database yet.
                                // Any other value is taken as the Compteur key of an existing row.
                                if (it.compteur == 0)
                                {
                                    {
                                        // Numeric fields and the date go straight into the
                                        // statement text as quoted literals. The six string fields
                                        // use ? markers and are sent as command parameters.
                                        sqlstatement = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                        sqlstatement += "'" + (it.dashboard.ToString() + "',");
                                        sqlstatement += "'" + (it.type.ToString() + "',");
                                        sqlstatement += "'" + (it.mid.ToString() + "',");
                                        sqlstatement += "'" + (it.order.ToString() + "',");
                                        sqlstatement += "?,";     // [name]
                                        sqlstatement += "?,";     // [Param1]
                                        sqlstatement += "?,";     // [Param2]
                                        sqlstatement += "?,";     // [Param3]
                                        sqlstatement += "?,";     // [Param4]
                                        sqlstatement += "?,";     // [Param5]
                                        sqlstatement += "'" + (date + "');");

                                        SqlCeCommand command = new SqlCeCommand(sqlstatement);
                                        // The ? markers are bound in the order the parameters are
                                        // added, so this order must match the column order in the
                                        // INSERT list: name, then Param1 through Param5.
                                        command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = it.name;
                                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = it.Param1;
                                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = it.Param2;
                                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = it.Param3;
                                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = it.Param4;
                                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = it.Param5;
                                        command.Connection = conn;
                                        command.ExecuteNonQuery();

                                        // @@Identity gives the last identity value made on this
                                        // connection. It must run on the same command and
                                        // connection right after the INSERT, before any other
                                        // insert, or it would return a different row's key.
                                        sqlstatement = "Select @@Identity";
                                        command.CommandText = sqlstatement;
                                        // Writes the new key back to the in-memory item, so a
                                        // later call updates this row instead of inserting it
                                        // again.
                                        it.compteur = Convert.ToInt32(command.ExecuteScalar());
                                        command.Dispose();

                                        flagCompteurChange = true;
                                    }
                                }
                                else
                                {
                                    {
                                        // The UPDATE rewrites every column except dashboard, so an
                                        // existing item cannot be moved to another message this
                                        // way.
                                        sqlstatement = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                                        sqlstatement += (",MMessageItems.[type1]='" + it.type.ToString() + "'");
                                        sqlstatement += (",MMessageItems.[mid]='" + it.mid.ToString() + "'");
                                        sqlstatement += (",MMessageItems.[order1]='" + it.order.ToString() + "'");
                                        sqlstatement += (",MMessageItems.[Param1]=?");
                                        sqlstatement += (",MMessageItems.[Param2]=?");
                                        sqlstatement += (",MMessageItems.[Param3]=?");
                                        sqlstatement += (",MMessageItems.[Param4]=?");
                                        sqlstatement += (",MMessageItems.[Param5]=?");
                                        sqlstatement += (",MMessageItems.[dt]='" + date + "'");
                                        // Only the row whose Compteur equals the item's key
                                        // changes. If that row no longer exists, ExecuteNonQuery
                                        // affects nothing and no error is raised.
                                        sqlstatement += (" WHERE ((MMessageItems.Compteur)=" + it.compteur.ToString() + ");");

                                        // The logged text still shows ? markers, because parameter
                                        // values are not part of the statement string.
                                        TVT.AjouteDebug("TVTMessageItemUpdate:" + sqlstatement);

                                        SqlCeCommand command = new SqlCeCommand(sqlstatement);
                                        // The same positional binding rule applies: name first,
                                        // then Param1 through Param5, matching the ? markers in
                                        // the SET list.
                                        command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = it.name;
                                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = it.Param1;
                                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = it.Param2;
                                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = it.Param3;
                                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = it.Param4;
                                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = it.Param5;
                                        command.Connection = conn;
                                        command.ExecuteNonQuery();

                                        command.Dispose();
                                    }
                                }
                            }
                        }
                    }

                    // ldiD holds items to delete. It is checked separately, so deletions run even
                    // when ldi is null or empty.
                    if (dashboard.ldiD != null)
                    {
                        if (dashboard.ldiD.Count > 0)
                        {
                            for (int i = 0; i < dashboard.ldiD.Count; i++)
                            {
                                TVTMessageItem it = (TVTMessageItem)dashboard.ldiD[i];

                                // Deletes by key only. An item still at compteur 0, which was
                                // never saved, matches no row and deletes nothing.
                                String sqlstatement = ("DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + it.compteur.ToString() + "));");

                                SqlCeCommand command = new SqlCeCommand(sqlstatement);
                                command.Connection = conn;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any failure, including opening the connection or a SQL error, ends the whole
                // pass. The message is stored in error and logged, and the method still returns
                // the flag.
                this.error = e.Message;
                TVT.AjouteDebug("TVTMessageItemsUpdateAllCE: error:" + this.error);
            }
            finally
            {
                // Runs on success and failure alike. The connection is closed only if it is open,
                // then always disposed.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                // Elapsed milliseconds between the two masked tick readings.
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + diffTick + "ms");
            }

            // True only if at least one item got a new compteur during this call.
            return flagCompteurChange;
        }

        public void TVTMessageItemDeleteCE(int id)
        {
            // Deletes one item row by its Compteur key. Failures are stored in error without being
            // logged.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The int id is formatted into the statement. An id matching no row deletes
                    // nothing.
                    String sqlstatement = ("DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id.ToString() + "));");

                    SqlCeCommand command = new SqlCeCommand(sqlstatement);
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + diffTick + "ms");
            }
        }

        public void TVTMessageItemClearCE()
        {
            // Removes every row from MMessageItems, across all messages. No filter is applied.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Without a WHERE clause, every item of every message is deleted.
                    String sqlstatement = ("DELETE FROM MMessageItems;");

                    SqlCeCommand command = new SqlCeCommand(sqlstatement);
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageItemClearCE: duration of SQL: " + diffTick + "ms");
            }
        }

        public void TVTMessageItemDeleteAllCE(TVTMessage dashboard)
        {
            // Deletes all items that belong to one message, matched through the item's dashboard
            // column against the message's compteur.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // Only dashboard.compteur is read, so the item lists held on the object are
                    // left unchanged in memory.
                    String sqlstatement = ("DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + dashboard.compteur.ToString() + "));");

                    SqlCeCommand command = new SqlCeCommand(sqlstatement);
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + diffTick + "ms");
            }
        }

        public void TVTMessageItemAddCE(TVTMessageItem user)
        {
            // Inserts one item, whether or not it already has a key, and writes the new identity
            // value back into user.compteur.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String sqlstatement;
                    // Same minute-precision date text as the batch update path.
                    string date = user.dt.ToString("yyyy-MM-dd HH:mm");


                    sqlstatement = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    sqlstatement += "'" + (user.dashboard.ToString() + "',");
                    sqlstatement += "'" + (user.type.ToString() + "',");
                    sqlstatement += "'" + (user.mid.ToString() + "',");
                    sqlstatement += "'" + (user.order.ToString() + "',");
                    // The six ? markers stand for name and Param1 through Param5, bound in the
                    // order of the Add calls below.
                    sqlstatement += "?,";
                    sqlstatement += "?,";
                    sqlstatement += "?,";
                    sqlstatement += "?,";
                    sqlstatement += "?,";
                    sqlstatement += "?,";
                    sqlstatement += "'" + (date + "');");

                    SqlCeCommand command = new SqlCeCommand(sqlstatement);
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = conn;
                    command.ExecuteNonQuery();

                    sqlstatement = "Select @@Identity";
                    command.CommandText = sqlstatement;

                    // If the insert or this query fails, the catch leaves compteur at its old
                    // value and puts the message in error.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + diffTick + "ms");
            }
        }

        public void TVTMessageItemAddAllCE(TVTMessage dashboard)
        {
            // Inserts every item in ldi as a new row, without looking at compteur, and writes each
            // new key back. Items that already have rows are therefore duplicated.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String sqlstatement;
                    // ldi is read without a null check. A null list throws, which the catch turns
                    // into an error message, and nothing is inserted.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTMessageItem it = (TVTMessageItem)dashboard.ldi[i];
                        string date = it.dt.ToString("yyyy-MM-dd HH:mm");

                        sqlstatement = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                        sqlstatement += "'" + (it.dashboard.ToString() + "',");
                        sqlstatement += "'" + (it.type.ToString() + "',");
                        sqlstatement += "'" + (it.mid.ToString() + "',");
                        sqlstatement += "'" + (it.order.ToString() + "',");
                        sqlstatement += "?,";
                        sqlstatement += "?,";
                        sqlstatement += "?,";
                        sqlstatement += "?,";
                        sqlstatement += "?,";
                        sqlstatement += "?,";
                        sqlstatement += "'" + (date + "');");

                        SqlCeCommand command = new SqlCeCommand(sqlstatement);
                        command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = it.name;
                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = it.Param1;
                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = it.Param2;
                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = it.Param3;
                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = it.Param4;
                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = it.Param5;
                        command.Connection = conn;
                        command.ExecuteNonQuery();

                        sqlstatement = "Select @@Identity";
                        command.CommandText = sqlstatement;

                        // Each key is read right after its own INSERT, so every item gets the
                        // identity of the row made for it.
                        it.compteur = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure partway leaves earlier items inserted and keyed, and later ones
                // untouched.
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + diffTick + "ms");
            }
        }

        // Message Client List
        public List<TVTMessage> getTVTMessageListCE(int company_ID)
        {
            // Returns the messages of one company_ID, sorted by name. If the company has none, a
            // root row named "Master Level" is created first, so after a successful run the list
            // is never empty.
            List<TVTMessage> listUser = new List<TVTMessage>();
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                // The read pass uses myConnectionStringRead. The insert below switches to
                // myConnectionString.
                conn = new SqlCeConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();

                    // SELECT * is read by column position below, so this code relies on the
                    // table's column order.
                    String sqlstatement = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";

                    SqlCeCommand commandSelect = new SqlCeCommand(sqlstatement);
                    commandSelect.Connection = conn;

                    // Each row becomes one TVTMessage. NULL columns leave the object's default
                    // value in place.
                    SqlCeDataReader reader = commandSelect.ExecuteReader();

                    while (reader.Read())
                    {
                        TVTMessage user = new TVTMessage();
                        // Ordinals 0 to 10 map to compteur, company_ID, name, Bdds, level, Param1
                        // to Param5, and dirType.
                        if (!reader.IsDBNull(0)) { user.compteur = reader.GetInt32(0); }
                        if (!reader.IsDBNull(1)) { user.company_ID = reader.GetInt32(1); }
                        if (!reader.IsDBNull(2)) { user.name = reader.GetString(2); }
                        if (!reader.IsDBNull(3)) { user.Bdds = reader.GetString(3); }
                        if (!reader.IsDBNull(4)) { user.level = reader.GetInt32(4); }
                        if (!reader.IsDBNull(5)) { user.Param1 = reader.GetString(5); }
                        if (!reader.IsDBNull(6)) { user.Param2 = reader.GetString(6); }
                        if (!reader.IsDBNull(7)) { user.Param3 = reader.GetString(7); }
                        if (!reader.IsDBNull(8)) { user.Param4 = reader.GetString(8); }
                        if (!reader.IsDBNull(9)) { user.Param5 = reader.GetString(9); }
                        if (!reader.IsDBNull(10)) { user.dirType = reader.GetInt32(10); }

                        listUser.Add(user);
                    }

                    // The reader is closed before the connection can be reused or replaced.
                    reader.Close();
                    reader.Dispose();

                    // An empty result for the company triggers creation of the root entry.
                    if (listUser.Count == 0)
                    {
                        // Create Master Level if not Exist
                        if (conn.State == ConnectionState.Open)
                        {
                            // The read connection is closed and disposed before conn is pointed at
                            // a new write connection. The finally block then cleans up that second
                            // one.
                            conn.Close();
                        }
                        conn.Dispose();
                        conn = new SqlCeConnection(myConnectionString);

                        if (conn != null)
                        {
                            conn.Open();

                            // The root row gets level 0 and dirType 1. The name is passed as the
                            // single ? parameter.
                            sqlstatement = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                            sqlstatement += "?,";                           // [name]
                            sqlstatement += "'" + ("0',");                  // [level]
                            sqlstatement += "'" + ("1',");                  // [dirType]
                            sqlstatement += "'" + (company_ID.ToString() + "');");

                            SqlCeCommand command = new SqlCeCommand(sqlstatement);
                            command.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            command.Connection = conn;
                            command.ExecuteNonQuery();

                            sqlstatement = "Select @@Identity";
                            command.CommandText = sqlstatement;

                            TVTMessage newuser = new TVTMessage();
                            // The new root is built in memory from the values just inserted, plus
                            // the identity key, rather than read back from the table.
                            newuser.compteur = Convert.ToInt32(command.ExecuteScalar());
                            newuser.level = 0;
                            newuser.dirType = 1;
                            newuser.name = "Master Level";
                            newuser.company_ID = company_ID;

                            listUser.Add(newuser);

                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the list holds whatever was read before the error, possibly nothing.
                this.error = e.Message;
                TVT.AjouteDebug("getTVTMessageListCE: error:" + this.error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + diffTick + "ms");
            }

            // Returned even after an error. Check error to tell an empty company from a failed
            // read.
            return listUser;
        }

        // Message Update
        public void TVTMessageUpdateCE(TVTMessage user)
        {
            // Rewrites every column of one MMessages row, found by Compteur, except company_ID.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // name, Bdds and Param1 to Param5 use ? markers. level and dirType go into the
                    // text as quoted numbers.
                    String sqlstatement = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                    sqlstatement += (",MMessages.[Level]='" + user.level.ToString() + "'");
                    sqlstatement += (",MMessages.[dirType]='" + user.dirType.ToString() + "'");
                    sqlstatement += (",MMessages.[Param1]=?");
                    sqlstatement += (",MMessages.[Param2]=?");
                    sqlstatement += (",MMessages.[Param3]=?");
                    sqlstatement += (",MMessages.[Param4]=?");
                    sqlstatement += (",MMessages.[Param5]=?");
                    // A compteur that matches no row updates nothing and raises no error.
                    sqlstatement += (" WHERE ((MMessages.Compteur)=" + user.compteur.ToString() + ");");

                    TVT.AjouteDebug("TVTMessageUpdate:" + sqlstatement);

                    SqlCeCommand command = new SqlCeCommand(sqlstatement);
                    // Parameters are added in the same order as the ? markers: name, Bdds, then
                    // Param1 to Param5.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    command.Connection = conn;
                    command.ExecuteNonQuery();

                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + diffTick + "ms");
            }
        }

        // Message Delete
        public void TVTMessageDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            // Recursive delete on a connection the caller has already opened. With dirType 1, it
            // first finds every message whose level equals id and deletes each one, with its
            // descendants, by calling itself. Then it removes the items of id and the message row
            // itself. There is no try block, so exceptions go up to the caller.
            if (dirType == 1)
            {
                List<int> listIdMsg = new List<int>();
                // Child messages are found through the level column holding the parent's Compteur.
                // For example, deleting message 5 first visits every row with level 5.
                String sqlstatement2 = ("SELECT * FROM MMessages WHERE ((MMessages.level)=" + id.ToString() + ");");

                SqlCeCommand commandSelect2 = new SqlCeCommand(sqlstatement2);
                commandSelect2.Connection = myConnection;

                SqlCeDataReader reader = commandSelect2.ExecuteReader();

                while (reader.Read())
                {
                    int idMsg = 0;
                    // A NULL or 0 key is skipped, so a row with key 0 is never recursed into.
                    if (!reader.IsDBNull(0)) { idMsg = reader.GetInt32(0); }

                    if (idMsg != 0)
                    {
                        listIdMsg.Add(idMsg);
                    }
                }

                // The reader is closed before recursing, because the nested calls run their own
                // commands on the same connection.
                reader.Close();
                reader.Dispose();

                // Children are handled with the same dirType 1 passed down, whatever their own
                // stored dirType, so the whole subtree is walked.
                for (int i = 0; i < listIdMsg.Count; i++)
                {
                    TVTMessageDelete1CE(ref myConnection, (int)listIdMsg[i], dirType);
                }
            }

            // The message's items are deleted before the message row, so no items are left
            // pointing at a missing message.
            String sqlstatement = ("DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id.ToString() + "));");

            SqlCeCommand command = new SqlCeCommand(sqlstatement);
            command.Connection = myConnection;
            command.ExecuteNonQuery();
            command.Dispose();

            // The message row goes last, after all descendants and items are gone.
            String sqlstatement1 = ("DELETE FROM MMessages WHERE (((MMessages.Compteur)=" + id.ToString() + "));");

            SqlCeCommand command1 = new SqlCeCommand(sqlstatement1);
            command1.Connection = myConnection;
            command1.ExecuteNonQuery();
            command1.Dispose();
        }

        public void TVTMessageDeleteCE(int id, int dirType)
        {
            // Opens a connection and starts the recursive delete from id. With dirType 1 the whole
            // subtree goes; otherwise only this message and its items.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The connection is passed by ref, and every recursive level uses it. A
                    // failure partway leaves earlier deletions committed.
                    TVTMessageDelete1CE(ref conn, id, dirType);
                }
            }
            catch (Exception e)
            {
                // Failures from any recursion depth end up here and are stored in error without
                // being logged.
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + diffTick + "ms");
            }
        }

        public void TVTMessageAddCE(TVTMessage user, int company_ID)
        {
            // Inserts one message for company_ID and writes the new identity into user.compteur.
            // The company_ID argument is used instead of user.company_ID.
            SqlCeConnection conn = null;

            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlCeConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    String sqlstatement;
                    {
                        // Ten columns. company_ID, Level and dirType are written as quoted
                        // literals, and the seven string columns use ? markers.
                        sqlstatement = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        sqlstatement += "'" + (company_ID.ToString() + "',");
                        sqlstatement += "?,";   // [name]
                        sqlstatement += "?,";   // [Bdds]
                        sqlstatement += "'" + (user.level.ToString() + "',");
                        sqlstatement += "'" + (user.dirType.ToString() + "',");
                        sqlstatement += "?,";   // [Param1]
                        sqlstatement += "?,";   // [Param2]
                        sqlstatement += "?,";   // [Param3]
                        sqlstatement += "?,";   // [Param4]
                        sqlstatement += "?);";  // [Param5]

                        SqlCeCommand command = new SqlCeCommand(sqlstatement);
                        // Seven parameters in marker order: name, Bdds, then Param1 to Param5.
                        command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4;
                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5;
                        command.Connection = conn;
                        command.ExecuteNonQuery();

                        sqlstatement = "Select @@Identity";
                        command.CommandText = sqlstatement;

                        // On failure compteur keeps its previous value, and the error text is in
                        // error.
                        user.compteur = Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // Timing covers opening the connection, the insert, the identity read and closing.
            if (TVT.traceDuration)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diffTick = (endTick - startTick);
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + diffTick + "ms");
            }
        }

        // MESSAGE END *************************************

    }
}
