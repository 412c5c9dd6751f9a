/*
 * Reads and writes three SQL Server Compact tables: MMessages (messages and dashboards),
 * MMessageItems (items tied to a dashboard through their dashboard column) and scheduledJobs. Each
 * public method opens its own connection, runs its commands, then closes and disposes the
 * connection in a finally block. Writes use myConnectionString and the two list readers use
 * myConnectionStringRead. Exceptions are caught rather than rethrown, so a failure shows only in
 * the class's error field, which these methods never clear on success. Inserts read the new
 * identity back into the object's compteur. When TVT.traceDuration is set, each method logs its
 * elapsed milliseconds through TVT.AjouteDebug.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;

using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    /**
      ------------------------------ <summary>
      Main class for accessing Central database
      </summary>
      -------------------------------*/
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes the single MMessageItems row whose compteur equals id. The id goes into the SQL
        /// as integer text. An id with no matching row deletes nothing and does not set error.
        /// </summary>
        public void TVTMessageItemDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is non-negative.
            // The later dt is the end tick minus this one, in milliseconds: for example, 1000 and
            // 1250 give 250ms.
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Deletes go through the write connection string, not myConnectionStringRead.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myCommandString0 = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id.ToString() + "));";
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                // The state is checked before Close because Open itself may have thrown, leaving
                // the connection closed. Dispose runs in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            // This runs after the finally block. The logged time therefore includes opening and
            // closing the connection, and it is also logged when the command failed, since the
            // exception was already caught.
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Empties MMessageItems completely, whatever the dashboard or company of each row. It uses
        /// the same open, execute and close pattern as the other writers.
        /// </summary>
        public void TVTMessageItemClearCE()
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myCommandString0 = "DELETE FROM MMessageItems;";
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageItemClearCE: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes only the items whose dashboard column equals message.compteur; the dashboard
        /// row itself and any nested dashboards stay.
        /// </summary>
        public void TVTMessageItemDeleteAllCE(TVTMessage message)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myCommandString0 = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + message.compteur.ToString() + "));";
                    // Of message, only compteur is read. The in-memory message.ldi list is left as
                    // it was, so the caller's items still exist in memory after their rows are
                    // gone.
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one item row. dashboard, type, mid and order are written into the SQL as quoted
        /// literals, while name and Param1 to Param5 are bound as parameters. The new identity is
        /// then read back into user.compteur. If anything fails, compteur keeps its previous value
        /// and error holds the message.
        /// </summary>
        public void TVTMessageItemAddCE(TVTMessageItem user)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myDate = user.dt.ToString("yyyy-MM-dd HH:mm");

                    // The order of the column list matters: each value below must line up with its
                    // column, including the six ? placeholders for name and Param1 to Param5.
                    String myCommandString0 = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    myCommandString0 += "'" + user.dashboard.ToString() + "',";
                    myCommandString0 += "'" + user.type.ToString() + "',";
                    myCommandString0 += "'" + user.mid.ToString() + "',";
                    myCommandString0 += "'" + user.order.ToString() + "',";
                    // The ? placeholders are positional, so the Parameters.Add calls must stay in
                    // the same order as these columns: name first, then Param1 to Param5.
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    // dt is stored as text formatted yyyy-MM-dd HH:mm, so seconds and anything
                    // finer are dropped before the value reaches the table.
                    myCommandString0 += "'" + myDate + "');";

                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    // name is declared NVarChar 255 and each Param NVarChar 4000. The parameter
                    // names only label them, because binding follows the order of addition.
                    myCommand0.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand0.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand0.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand0.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand0.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand0.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();

                    // The same command and the same open connection are reused for this step.
                    // Select @@Identity returns the last identity generated on this connection, so
                    // it must run after the insert and before the connection is closed.
                    myCommandString0 = "Select @@Identity";
                    myCommand0.CommandText = myCommandString0;
                    // The caller's object is updated in place, so the caller sees the new id
                    // without a return value.
                    user.compteur = Convert.ToInt32(myCommand0.ExecuteScalar());
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item of message.ldi over one shared connection, in list order, each item
        /// getting its own compteur. An empty list inserts nothing. A failure stops the loop:
        /// earlier items stay inserted with their ids set, later ones keep their old compteur.
        /// </summary>
        public void TVTMessageItemAddAllCE(TVTMessage message)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // i is declared outside the loop but not used after it.
                    int i;
                    //--------
                    for (i = 0; i < message.ldi.Count; i++)
                    {
                        // user is the very object held in message.ldi, so the compteur set below
                        // is written back into the list element.
                        TVTMessageItem user = message.ldi[i];
                        String myDate = user.dt.ToString("yyyy-MM-dd HH:mm");

                        String myCommandString0 = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                        // Each item is stored under its own dashboard value, not under
                        // message.compteur, so items must already carry the right owner.
                        myCommandString0 += "'" + user.dashboard.ToString() + "',";
                        myCommandString0 += "'" + user.type.ToString() + "',";
                        myCommandString0 += "'" + user.mid.ToString() + "',";
                        myCommandString0 += "'" + user.order.ToString() + "',";
                        myCommandString0 += "?,";
                        myCommandString0 += "?,";
                        myCommandString0 += "?,";
                        myCommandString0 += "?,";
                        myCommandString0 += "?,";
                        myCommandString0 += "?,";
                        myCommandString0 += "'" + myDate + "');";

                        // A fresh command is built for each item, so the parameters bound for one
                        // item do not build up on the next item's command.
                        SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                        myCommand0.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand0.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand0.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand0.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand0.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand0.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                        myCommand0.Connection = myConnection;
                        myCommand0.ExecuteNonQuery();

                        myCommandString0 = "Select @@Identity";
                        myCommand0.CommandText = myCommandString0;
                        // The identity is read right after each insert, before the next insert
                        // replaces it. For a list of three items, this runs three times and sets
                        // three separate compteur values.
                        user.compteur = Convert.ToInt32(myCommand0.ExecuteScalar());
                        myCommand0.Dispose();
                        //--------
                    }
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns every MMessages row for company_ID, sorted by name, read with
        /// myConnectionStringRead. If the company has no rows, a root row named Master Level is
        /// inserted and returned as the only element. On failure the list holds whatever was read
        /// before the exception, possibly nothing, and the error is also written to the debug log.
        /// </summary>
        public List<TVTMessage> getTVTMessageListCE(int company_ID)
        {
            List<TVTMessage> res = new List<TVTMessage>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //--------
                    String myCommandString0 = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Connection = myConnection;

                    SqlCeDataReader reader = myCommand0.ExecuteReader();

                    // Call Read before accessing data. 
                    while (reader.Read())
                    {
                        TVTMessage user = new TVTMessage();
                        // Columns are mapped by ordinal, 0 to 10, so this depends on the column
                        // order of MMessages. A null column leaves that field as TVTMessage sets
                        // it when constructed.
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
                        res.Add(user);
                    }

                    // Call Close when done reading. 
                    reader.Close();
                    reader.Dispose();

                    // Seeding happens only when the read found zero rows. Later calls for the same
                    // company find the seeded row and skip this block.
                    if (res.Count == 0)
                    {
                        //--------
                        // Create user0 if does not exist at beginning
                        // TVT table 
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        // The read connection is closed and replaced by a write connection for the
                        // insert. Because the variable is reassigned, the finally block closes
                        // this new connection, not the old one.
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // level and dirType are literals here: 0 and 1. level is the column
                            // TVTMessageDelete1CE matches against a parent's compteur, so this row
                            // is looked up as a child only of id 0. dirType 1 is the value that
                            // makes TVTMessageDelete1CE treat a row as a dashboard.
                            myCommandString0 = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                            myCommandString0 += "?,";
                            myCommandString0 += "'0',";
                            myCommandString0 += "'1',";
                            myCommandString0 += "'" + company_ID.ToString() + "');";

                            myCommand0 = new SqlCeCommand(myCommandString0);
                            // Only the name is bound as a parameter, declared with size 50. The
                            // remaining values are literals in the SQL text.
                            myCommand0.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";

                            myCommand0.Connection = myConnection;
                            myCommand0.ExecuteNonQuery();

                            myCommandString0 = "Select @@Identity";
                            myCommand0.CommandText = myCommandString0;
                            // The returned object is built in memory from the values just inserted
                            // rather than read back. Its Bdds and Param fields keep their
                            // defaults.
                            TVTMessage p = new TVTMessage();
                            p.compteur = Convert.ToInt32(myCommand0.ExecuteScalar());
                            p.level = 0;
                            p.dirType = 1;
                            p.name = "Master Level";
                            p.company_ID = company_ID;
                            res.Add(p);
                            myCommand0.Dispose();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Unlike the write methods, the read methods also send the error to the debug log.
                error=e.Message;
                TVT.AjouteDebug("getTVTMessageListCE: error:" + error);
                // Handle exception.
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + dt.ToString() + "ms");
            }
            // res is created before the try block, so the caller always gets a list, never null.
            return res;
        }

        /// <summary>
        /// Rewrites every editable column of the MMessages row whose compteur equals user.compteur.
        /// company_ID is not touched. level and dirType are inlined as literals, and the other text
        /// values are bound by position. A compteur that matches no row updates nothing and sets no
        /// error.
        /// </summary>
        public void TVTMessageUpdateCE(TVTMessage user)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myCommandString0 = "UPDATE MMessages SET MMessages.[name]=?,MMessages.[Bdds]=?";
                    myCommandString0 += ",MMessages.[Level]='" + user.level.ToString() + "'";
                    myCommandString0 += ",MMessages.[dirType]='" + user.dirType.ToString() + "'";
                    myCommandString0 += ",MMessages.[Param1]=?";
                    myCommandString0 += ",MMessages.[Param2]=?";
                    myCommandString0 += ",MMessages.[Param3]=?";
                    myCommandString0 += ",MMessages.[Param4]=?";
                    myCommandString0 += ",MMessages.[Param5]=?";
                    myCommandString0 += " WHERE ((MMessages.Compteur)=" + user.compteur.ToString() + ");";
                    // This log runs on every call, whether or not traceDuration is set. It shows
                    // the SQL with ? placeholders, not the bound values.
                    TVT.AjouteDebug("TVTMessageUpdate:" + myCommandString0);
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    // The Add order must follow the ? order in the SET clause: name, Bdds, then
                    // Param1 to Param5.
                    myCommand0.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand0.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand0.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand0.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand0.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand0.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand0.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Needs an already open connection and does not open, close or catch anything itself, so
        /// exceptions go back to the caller. When dirType is 1, it deletes every message whose
        /// level equals id by recursing into each one, then deletes id's items and finally id's
        /// row. Each recursive call passes the same dirType 1, so every descendant's own children
        /// are searched too. Example: dashboard 5 with children 8 and 9, where 9 has child 12, is
        /// removed in the order 8, 12, 9, 5.
        /// </summary>
        public void TVTMessageDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            // to be called repeatdly, to delete several messages. Hence, connection should have been opened befor.

            // delete the sons
            if (dirType == 1)
            {
                // it is a dashboard
                List<int> LID = new List<int>();
                String myCommandString0 = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + id.ToString() + ");";
                SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                myCommand0.Connection = myConnection;

                SqlCeDataReader reader = myCommand0.ExecuteReader();

                // Call Read before accessing data. 
                while (reader.Read())
                {
                    // sid starts at 0, and any row whose first column is null or 0 is skipped, so
                    // no recursion is made for id 0.
                    int sid = 0;
                    if (!reader.IsDBNull(0)) sid = reader.GetInt32(0);
                    if (sid != 0) LID.Add(sid);
                }

                // Call Close when done reading. 
                reader.Close();
                // Child ids are all collected into LID and the reader is closed before any
                // recursive call runs its own commands on this connection.
                reader.Dispose();

                int i;
                for (i = 0; i < LID.Count; i++)
                {
                    TVTMessageDelete1CE(ref myConnection, LID[i], dirType);
                }
            }
            // Items are removed before their message row, at every level of the recursion.
            String myCommandString = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id.ToString() + "));";
            SqlCeCommand myCommand = new SqlCeCommand(myCommandString);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            myCommandString = "DELETE FROM MMessages WHERE (((MMessages.Compteur)=" + id.ToString() + "));";
            myCommand = new SqlCeCommand(myCommandString);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens one write connection and hands it to TVTMessageDelete1CE, which deletes id and,
        /// for a dashboard, its whole subtree. A failure part-way through stops the walk and
        /// records the message in error. No transaction appears here, so rows deleted before the
        /// failure are already gone.
        /// </summary>
        public void TVTMessageDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    TVTMessageDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new MMessages row and stores the new identity in user.compteur. The company
        /// comes from the company_ID argument, not from user.company_ID, which is left unchanged.
        /// level and dirType are inlined as literals, and the text columns are bound by position.
        /// </summary>
        public void TVTMessageAddCE(TVTMessage user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //--------
                    String myCommandString0 = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    myCommandString0 += "'" + company_ID.ToString() + "',";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "'" + user.level.ToString() + "',";
                    myCommandString0 += "'" + user.dirType.ToString() + "',";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?,";
                    myCommandString0 += "?);";

                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand0.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    // In this insert, Param1 to Param5 are declared with size 255, while
                    // TVTMessageUpdateCE and the item inserts declare 4000.
                    myCommand0.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                    myCommand0.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                    myCommand0.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                    myCommand0.Parameters.Add("@Param4", SqlDbType.NVarChar, 255).Value = user.Param4;
                    myCommand0.Parameters.Add("@Param5", SqlDbType.NVarChar, 255).Value = user.Param5;
                    myCommand0.Connection = myConnection;
                    myCommand0.ExecuteNonQuery();

                    myCommandString0 = "Select @@Identity";
                    myCommand0.CommandText = myCommandString0;
                    // As in the item inserts, @@Identity is read on the same open connection
                    // immediately after the insert.
                    user.compteur = Convert.ToInt32(myCommand0.ExecuteScalar());
                    myCommand0.Dispose();
                    //--------
                }
            }
            catch (Exception e)
            {
                // Handle exception.
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns every scheduledJobs row for company_ID, sorted by name, read with
        /// myConnectionStringRead. Unlike getTVTMessageListCE, it seeds nothing, so a company with
        /// no jobs gets an empty list. On failure, the list holds the rows read so far and the
        /// error is logged.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsListCE(int company_ID)
        {

            List<ScheduledJobs> res = new List<ScheduledJobs>();
            SqlCeConnection myConnection = null;
            int t1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //--------
                    String myCommandString0 = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID.ToString() + ") ORDER BY scheduledJobs.name;";
                    SqlCeCommand myCommand0 = new SqlCeCommand(myCommandString0);
                    myCommand0.Connection = myConnection;

                    SqlCeDataReader reader = myCommand0.ExecuteReader();

                    // Call Read before accessing data. 
                    while (reader.Read())
                    {
                        ScheduledJobs user = new ScheduledJobs();
                        // Columns are mapped by ordinal, 0 to 15. A null value leaves the
                        // ScheduledJobs field at the value it was constructed with.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.company_ID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.level = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.name = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.type = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.recurType = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.recurInterval = reader.GetInt32(6);
                        // Ordinals 7 to 10 are read with GetDateTime, so those columns must hold
                        // datetime values for the read to succeed.
                        if (!reader.IsDBNull(7)) user.beginDate = reader.GetDateTime(7);
                        if (!reader.IsDBNull(8)) user.endDate = reader.GetDateTime(8);
                        if (!reader.IsDBNull(9)) user.jobDate = reader.GetDateTime(9);
                        if (!reader.IsDBNull(10)) user.lastExecuted = reader.GetDateTime(10);
                        if (!reader.IsDBNull(11)) user.Param1 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) user.Param2 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) user.Param3 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) user.Param4 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) user.Param5 = reader.GetString(15);
                        res.Add(user);
                    }

                    // Call Close when done reading. 
                    reader.Close();
                    reader.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getScheduledJobsListCE: error:" + error);
                // Handle exception.
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    //---------                    
                }
            }
            if (TVT.traceDuration)
            {
                int t2 = Environment.TickCount & Int32.MaxValue; int dt = (t2 - t1); TVT.AjouteDebug("getScheduledJobsList: duration of SQL: " + dt.ToString() + "ms");
            }
            // As with getTVTMessageListCE, the list exists from the start of the method and is
            // never null.
            return res;
        }
    }
}
