/*
 * Stores and reads three kinds of records in SQL Server through ADO.NET: message entries with
 * their items, computer problem entries, and media-to-database links. Each public method opens its
 * own connection, runs one or more commands, and always closes and disposes the connection in a
 * finally block. Reads use myConnectionStringRead and writes use myConnectionString. Exceptions
 * are not rethrown: most methods copy the message into the shared error field, and some also log
 * it through TVT.AjouteDebug. When TVT.traceDuration is set, the elapsed time in milliseconds is
 * logged after the work ends.
 */
using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts every item in dashboard.ldi as its own row in MMessageItems, in list order, over
        /// one shared connection. After each insert it writes the row's new identity back into that
        /// item's compteur. There is no transaction, so if item k fails, items before it stay
        /// inserted, items from k onward are skipped, and only error records the failure. An empty
        /// list opens and closes the connection without running any command.
        /// </summary>
        public void TVTMessageItemAddAllSQL(TVTMessage dashboard)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            // Clearing the sign bit keeps the tick reading non-negative even after TickCount turns
            // negative, so the later subtraction gives elapsed milliseconds (for example,
            // TickCount -5 masks to 2147483643).
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    {
                        string sqlStatement;
                        // Each pass builds a new command, so parameter collections are never
                        // shared between items.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTMessageItem item = dashboard.ldi[i];

                            sqlStatement = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                            // The four numeric fields are written straight into the statement text
                            // as quoted values, and the string and date fields go through
                            // parameters.
                            sqlStatement += "'" + item.dashboard.ToString() + "',";
                            sqlStatement += "'" + item.type.ToString() + "',";
                            sqlStatement += "'" + item.mid.ToString() + "',";
                            sqlStatement += "'" + item.order.ToString() + "',";
                            sqlStatement += "@name,";
                            sqlStatement += "@Param1,";
                            sqlStatement += "@Param2,";
                            sqlStatement += "@Param3,";
                            sqlStatement += "@Param4,";
                            sqlStatement += "@Param5,";
                            sqlStatement += "@maDate);";

                            System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);

                            // The parameters are added under their names, so their order does not
                            // have to match the placeholders. If one of these values is null,
                            // SqlClient treats the parameter as not supplied and the insert
                            // throws, which lands in the catch below.
                            myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = item.dt;
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = item.name;
                            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = item.Param1;
                            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = item.Param2;
                            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = item.Param3;
                            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = item.Param4;
                            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = item.Param5;
                            // The command must be bound to the already-open connection before it
                            // runs, and the identity query below needs that same connection.
                            myCommand.Connection = myConnection;

                            int result = myCommand.ExecuteNonQuery();

                            // The same command object and connection are reused, so @@Identity
                            // returns the identity created by the insert just above in this
                            // session.
                            sqlStatement = "Select @@Identity";
                            myCommand.CommandText = sqlStatement;
                            item.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception eSql_Err)
            {
                // Callers detect failure only by checking error, because no exception escapes.
                error = eSql_Err.Message;
            }
            finally
            {
                // Runs on success and on failure, so the connection is never left open even if an
                // insert throws partway through the loop.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The duration is measured even after a caught failure, so it also covers failed
            // attempts.
            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns every MMessages row for one company, sorted by name. If the company has none, it
        /// creates and returns a single root entry named "Master Level" with level 0 and dirType 1.
        /// As a result, a successful call for a company always returns at least one entry. On any
        /// failure the list gathered so far is returned and error is set.
        /// </summary>
        public List<TVTMessage> getTVTMessageListSQL(int company_ID)
        {
            List<TVTMessage> liste = new List<TVTMessage>();

            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                // The read-only connection string is used first, and the code switches to the
                // write string only if a row has to be inserted.
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    System.Data.SqlClient.SqlDataReader myReader;
                    string sqlStatement = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTMessage data = new TVTMessage();

                        // Columns are read by ordinal from SELECT *, so the table's column order
                        // must be compteur, company_ID, name, Bdds, level, Param1 to Param5,
                        // dirType. NULL columns leave the TVTMessage default in place.
                        if (!myReader.IsDBNull(0)) data.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) data.company_ID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) data.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) data.Bdds = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) data.level = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) data.Param1 = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) data.Param2 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) data.Param3 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) data.Param4 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) data.Param5 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) data.dirType = myReader.GetInt32(10);
                        liste.Add(data);
                    }
                    // The reader is closed before the connection is swapped out below.
                    myReader.Close();
                    myReader.Dispose();

                    // An empty result means the company has no entries yet, so a root entry is
                    // created for it.
                    if (liste.Count == 0)
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();
                        // The read connection is closed and replaced with a connection on the
                        // write string, because the insert must go through that string. The
                        // finally block then disposes this new connection.
                        myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            sqlStatement = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                            sqlStatement += "@name,";
                            // Level 0 and dirType 1 are fixed here, and the same values are copied
                            // into the returned object further down so that it matches the stored
                            // row.
                            sqlStatement += "'0',";
                            sqlStatement += "'1',";
                            sqlStatement += "'" + company_ID.ToString() + "');";
                            myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand.Connection = myConnection;
                            int result = myCommand.ExecuteNonQuery();
                            // The identity comes from the insert just run on this connection and
                            // becomes the returned entry's compteur.
                            sqlStatement = "Select @@Identity";
                            myCommand.CommandText = sqlStatement;
                            TVTMessage data = new TVTMessage();
                            data.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            data.level = 0;
                            data.dirType = 1;
                            data.name = "Master Level";
                            data.company_ID = company_ID;
                            liste.Add(data);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception eSql_Err)
            {
                // Unlike the write methods, this failure is also logged.
                error = eSql_Err.Message;
                TVT.AjouteDebug("getTVTMessageListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + diff1.ToString() + "ms");
            }

            return liste;
        }

        /// <summary>
        /// Overwrites every editable column of the MMessages row whose Compteur equals
        /// user.compteur. If no row matches, the command changes nothing and no error is reported.
        /// </summary>
        public void TVTMessageUpdateSQL(TVTMessage user)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "UPDATE MMessages SET MMessages.[name]=@name,MMessages.[Bdds]=@Bdds";
                    // level and dirType are written into the text as quoted numbers, and the other
                    // fields are passed as parameters.
                    sqlStatement += ",MMessages.[Level]='" + user.level.ToString() + "'";
                    sqlStatement += ",MMessages.[dirType]='" + user.dirType.ToString() + "'";
                    sqlStatement += ",MMessages.[Param1]=@Param1";
                    sqlStatement += ",MMessages.[Param2]=@Param2";
                    sqlStatement += ",MMessages.[Param3]=@Param3";
                    sqlStatement += ",MMessages.[Param4]=@Param4";
                    sqlStatement += ",MMessages.[Param5]=@Param5";
                    sqlStatement += " WHERE ((MMessages.Compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows the inlined values but only the placeholder names for
                    // the parameterised fields.
                    TVT.AjouteDebug("TVTMessageUpdate:" + sqlStatement);
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                error = eSql_Err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes one entry, its items and, when dirType is 1, every entry whose level equals this
        /// id, recursively. It runs on a connection the caller has already opened and does not
        /// catch exceptions, so failures propagate to the caller. Each row is removed only after
        /// its descendants and its items are gone. For example, if 5 has children 8 and 9 and 8 has
        /// child 12, the rows are removed in the order 12, 8, 9, 5.
        /// </summary>
        public void TVTMessageDelete1SQL(ref System.Data.SqlClient.SqlConnection myConnection, int id, int dirType)
        {
            string sqlStatement;
            // Only dirType 1 descends into children, and the same dirType is passed down, so the
            // whole subtree is walked.
            if (dirType == 1)
            {
                List<int> ids = new List<int>();
                sqlStatement = "SELECT * FROM MMessages WHERE ((MMessages.level)=" + id.ToString() + ");";
                System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                myCommand.Connection = myConnection;
                // Only column 0 (the compteur) of each child row is used.
                System.Data.SqlClient.SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int emplid = 0;
                    if (!myReader.IsDBNull(0)) emplid = myReader.GetInt32(0);
                    // A NULL or zero compteur is skipped, so no recursive delete is issued for id
                    // 0.
                    if (emplid != 0)
                    {
                        ids.Add(emplid);
                    }
                }
                // All child ids are collected and the reader is closed before recursing, because
                // the recursive calls run new commands on this same connection while it can serve
                // only one open reader.
                myReader.Close();
                myReader.Dispose();
                for (int i = 0; i < ids.Count; i++)
                {
                    TVTMessageDelete1SQL(ref myConnection, ids[i], dirType);
                }
            }
            // Items are deleted by the dashboard column, which holds the owning entry's compteur
            // as written by TVTMessageItemAddAllSQL.
            sqlStatement = "DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + id.ToString() + "));";
            System.Data.SqlClient.SqlCommand myCommandd = new System.Data.SqlClient.SqlCommand(sqlStatement);
            myCommandd.Connection = myConnection;
            myCommandd.ExecuteNonQuery();
            myCommandd.Dispose();

            // Removes the entry itself once its items and any descendants are gone.
            sqlStatement = "DELETE FROM MMessages WHERE (((MMessages.Compteur)=" + id.ToString() + "));";
            myCommandd = new System.Data.SqlClient.SqlCommand(sqlStatement);
            myCommandd.Connection = myConnection;
            myCommandd.ExecuteNonQuery();
            myCommandd.Dispose();
        }

        /// <summary>
        /// Supprime
        /// </summary>
        public void TVTMessageDeleteSQL(int id,int dirType)
        {
            // Opens the connection that the recursive delete shares for all of its commands, and
            // closes it once the whole cascade finishes or fails.
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTMessageDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (System.Exception eSql_Err)
            {
                // There is no transaction around the cascade, so rows deleted before a failure
                // stay deleted and only error reports the failure.
                error = eSql_Err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new MMessages row for company_ID from user's fields, then stores the new
        /// identity in user.compteur. On failure, user.compteur keeps its previous value and error
        /// is set.
        /// </summary>
        public void TVTMessageAddSQL(TVTMessage user, int company_ID)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "INSERT INTO MMessages([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // company_ID comes from the argument rather than from user.company_ID.
                    sqlStatement += "'" + company_ID.ToString() + "',";
                    sqlStatement += "@name,";
                    sqlStatement += "@Bdds,";
                    sqlStatement += "'" + user.level.ToString() + "',";
                    sqlStatement += "'" + user.dirType.ToString() + "',";
                    sqlStatement += "@Param1,";
                    sqlStatement += "@Param2,";
                    sqlStatement += "@Param3,";
                    sqlStatement += "@Param4,";
                    sqlStatement += "@Param5);";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    // Here every string parameter is declared with size 255, including Param1 to
                    // Param5.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 255).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 255).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    // This is read on the same connection right after the insert, so it returns
                    // that row's identity.
                    sqlStatement = "Select @@Identity";
                    myCommand.CommandText = sqlStatement;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                error = eSql_Err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Reads ComputersProblems rows chosen by mode, newest dt first except in mode 1. If any
        /// step fails, the rows read so far are returned, the message is logged, and error is set.
        /// </summary>
        public List<TVTComputerProblem> getTVTComputerProblemsSQL(int id, string name, int mode)
        {
            List<TVTComputerProblem> liste = new List<TVTComputerProblem>();

            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                // The read-only connection string is used because this method only reads.
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    System.Data.SqlClient.SqlDataReader myReader;
                    string sqlStatement;
                    // Mode 1 returns the row with compteur id. Mode 2 returns all rows for
                    // compteurEVW id, and mode 3 returns only the most recent of those. Mode 4
                    // returns rows for a list of compteurEVW values taken from name. Any other
                    // mode returns the whole table.
                    switch (mode)
                    {
                        case 1:
                            sqlStatement = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteur=" + id.ToString() + ";";
                            break;
                        case 2:
                            sqlStatement = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + id.ToString() + " ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 3:
                            // TOP 1 combined with ORDER BY dt DESC yields at most one row, the
                            // latest for that compteurEVW.
                            sqlStatement = "SELECT TOP 1 * FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + id.ToString() + " ORDER BY ComputersProblems.dt DESC;";
                            break;
                        case 4:
                            List<string> idList = new List<string>();
                            // name is split on commas, and each piece is trimmed of spaces and
                            // single quotes and kept only if it parses as an int. For example,
                            // "'12', 7 ,abc" gives IN (12,7). A null name is treated as empty.
                            foreach (string part in (name ?? "").Split(','))
                            {
                                int value;
                                if (int.TryParse(part.Trim().Trim('\'').Trim(), out value)) idList.Add(value.ToString());
                            }
                            // Each value was re-rendered from a parsed int, so the list holds only
                            // digits and commas. If no piece parses, the list is empty, SQL Server
                            // rejects the statement, and the catch leaves the result empty.
                            sqlStatement = "SELECT * FROM ComputersProblems WHERE ComputersProblems.compteurEVW IN (" + string.Join(",", idList) + ") ORDER BY ComputersProblems.dt DESC;";
                            break;
                        default:
                            sqlStatement = "SELECT * FROM ComputersProblems ORDER BY ComputersProblems.dt DESC;";
                            break;
                    }
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTComputerProblem data = new TVTComputerProblem();

                        // The ordinals assume column order compteur, compteurEVW, dt, type, state,
                        // stateDate, infos, mails, Param1, Param2. NULL columns keep the
                        // TVTComputerProblem defaults.
                        if (!myReader.IsDBNull(0)) data.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) data.compteurEVW = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) data.dt = myReader.GetDateTime(2);
                        if (!myReader.IsDBNull(3)) data.type = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) data.state = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) data.stateDate = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6)) data.infos = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) data.mails = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) data.Param1 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) data.Param2 = myReader.GetString(9);
                        liste.Add(data);
                    }
                    myReader.Close();
                    myReader.Dispose(); 
                }
            }
            catch (System.Exception eSql_Err)
            {
                // The raw exception message is logged without a method prefix.
                error = eSql_Err.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getTVTComputerProblems: duration of SQL: " + diff1.ToString() + "ms");
            }

            return liste;
        }

        /// <summary>
        /// Chooses between update and insert by compteur: a non-zero value means the row already
        /// exists. After an insert, compteur holds the new identity, so a second call with the same
        /// object updates that row.
        /// </summary>
        public void updateOrCreateTVTComputerProblemsSQL(TVTComputerProblem user)
        {
            if (user.compteur != 0)
            {
                TVTComputerProblemUpdateSQL(user);
                return;
            }
            TVTComputerProblemdAddSQL(user);
            return;
        }

        /// <summary>
        /// Rewrites every column of the ComputersProblems row whose Compteur equals user.compteur.
        /// If no row matches, nothing changes and no error is reported.
        /// </summary>
        public void TVTComputerProblemUpdateSQL(TVTComputerProblem user)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "UPDATE ComputersProblems SET ";
                    // compteurEVW, type and state are written into the text as quoted numbers,
                    // while dates and strings go through parameters.
                    sqlStatement += "ComputersProblems.[compteurEVW]='" + user.compteurEVW.ToString() + "'";
                    sqlStatement += ",ComputersProblems.[dt]=@maDate";
                    sqlStatement += ",ComputersProblems.[type]='" + user.type.ToString() + "'";
                    sqlStatement += ",ComputersProblems.[state]='" + user.state.ToString() + "'";
                    sqlStatement += ",ComputersProblems.[stateDate]=@maDate1";
                    sqlStatement += ",ComputersProblems.[infos]=@infos";
                    sqlStatement += ",ComputersProblems.[mails]=@mails";
                    sqlStatement += ",ComputersProblems.[Param1]=@Param1";
                    sqlStatement += ",ComputersProblems.[Param2]=@Param2";
                    sqlStatement += " WHERE ((ComputersProblems.Compteur)=" + user.compteur.ToString() + ");";
                    // The statement is logged before it runs, with parameter placeholders instead
                    // of their values.
                    TVT.AjouteDebug("TVTComputerProblemUpdateSQL:" + sqlStatement);
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    // dt and stateDate are sent as SQL DateTime values.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@infos", System.Data.SqlDbType.NVarChar,4000).Value = user.infos;
                    myCommand.Parameters.Add("@mails", System.Data.SqlDbType.NVarChar, 512).Value = user.mails;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                error = eSql_Err.Message;
                TVT.AjouteDebug("TVTComputerProblemUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTComputerProblemUpdate: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// With mode 1, deletes every problem row for compteurEVW id whose dt is at or before
        /// maDate. With any other mode, deletes only the row whose compteur is id, and maDate is
        /// unused.
        /// </summary>
        public void TVTComputerProblemDeleteSQL(int id, int mode, System.DateTime maDate)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "DELETE FROM ComputersProblems WHERE (((ComputersProblems.compteur)=" + id.ToString() + "));";
                    // Mode 1 replaces the statement built above and reads id as a compteurEVW
                    // value rather than a compteur.
                    if (mode == 1)
                    {
                        sqlStatement = "DELETE FROM ComputersProblems WHERE ComputersProblems.compteurEVW=" + id.ToString() + "AND ComputersProblems.dt<=@maDate;";
                    }
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    if (mode == 1)
                    {
                        // The @maDate parameter is added only in mode 1, because only that
                        // statement refers to it.
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = maDate;
                    }
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                error = eSql_Err.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTComputerProblemDelete: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new ComputersProblems row from user and writes the generated identity into
        /// user.compteur. On failure, compteur keeps its old value, error is set, and the exception
        /// message is logged.
        /// </summary>
        public void TVTComputerProblemdAddSQL(TVTComputerProblem user)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "INSERT INTO ComputersProblems([compteurEVW],[dt],[type],[state],[stateDate],[infos],[mails],[Param1],[Param2]) VALUES (";
                    // These numeric fields are inlined as quoted text, in the same way as the
                    // matching update.
                    sqlStatement += "'" + user.compteurEVW.ToString() + "',";
                    sqlStatement += "@maDate,";
                    sqlStatement += "'" + user.type.ToString() + "',";
                    sqlStatement += "'" + user.state.ToString() + "',";
                    sqlStatement += "@maDate1,";
                    sqlStatement += "@infos,";
                    sqlStatement += "@mails,";
                    sqlStatement += "@Param1,";
                    sqlStatement += "@Param2);";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@infos", System.Data.SqlDbType.NVarChar,4000).Value = user.infos;
                    myCommand.Parameters.Add("@mails", System.Data.SqlDbType.NVarChar, 512).Value = user.mails;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    // This is read on the same connection right after the insert, so it returns
                    // the identity of this row.
                    sqlStatement = "Select @@Identity";
                    myCommand.CommandText = sqlStatement;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                error = eSql_Err.Message;
                TVT.AjouteDebug("TVTComputerProblemdAddSQL  exception: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTComputerProblemAdd: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Gets the TVTMediasDatabase .
        /// </summary>
        /// <returns>The TVTMediasDatabase.</returns>
        public List<TVTMediasDatabase> getTVTMediasDatabasesSQL(int mediaId,int databaseId,int mode)
        {
            // Mode 1 returns all links for mediaId, mode 2 returns links for one mediaId and
            // databaseId pair, and any other mode returns the whole table. On failure the rows
            // read so far are returned, error is set, and the message is logged.
            List<TVTMediasDatabase> liste = new List<TVTMediasDatabase>();

            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    System.Data.SqlClient.SqlDataReader myReader;
                    string sqlStatement="";
                    // The ids are ints rendered into the statement text, so each filter compares
                    // against a numeric literal.
                    switch (mode) {
                        case 1: 
                            sqlStatement = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=" + mediaId.ToString() +";";
                            break;
                        case 2:
                            sqlStatement = "SELECT * FROM MediasDatabases WHERE MediasDatabases.mediaId=" + mediaId.ToString() + " AND MediasDatabases.databaseId=" + databaseId.ToString() +";";
                            break;
                        default:
                            sqlStatement = "SELECT * FROM MediasDatabases;";
                            break;
                    }
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTMediasDatabase data = new TVTMediasDatabase();

                        // The ordinals assume column order compteur, mediaId, dataBaseId,
                        // recordId.
                        if (!myReader.IsDBNull(0)) data.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) data.mediaId = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) data.dataBaseId = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) data.recordId = myReader.GetInt32(3);
                        liste.Add(data);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                // Callers cannot tell a failed read from an empty one, except by checking error.
                error = eSql_Err.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getTVTMediasDatabases: duration of SQL: " + diff1.ToString() + "ms");
            }

            return liste;

        }

        /// <summary>
        /// Ensures a link exists between mediaId and databaseId. It returns true when a new row was
        /// inserted and false when at least one already existed. If setFlag is true, the existing
        /// rows get recordId 1.
        /// </summary>
        public bool createTVTMediasDatabasesSQL(int mediaId, int databaseId,bool setFlag=true)
        {
            // Mode 2 matches on both ids, so this finds only the exact pair.
            List<TVTMediasDatabase> data = getTVTMediasDatabasesSQL(mediaId, databaseId, 2);
            // A failed lookup also returns an empty list, so it leads to an insert attempt as
            // well.
            if (data == null || data.Count == 0) { 
                TVTMediasDatabasedAddSQL(mediaId, databaseId);
                return true;
            }
            // Marking the existing rows with recordId 1 protects them from the recordId 0 sweep in
            // TVTMediasDatabaseDeleteSQL mode 1.
            if (setFlag)
            {
                for (int i=0;i<data.Count;i++) { 
                    TVTMediasDatabasedSetFlagSQL(1, data[i].compteur);
                }
            }
            // False means no insert took place, whether or not flags were set.
            return false;
        }

        /// <summary>
        /// Deletes MediasDatabases rows, choosing the filter by mode. The call is logged before
        /// anything runs, so attempts are recorded even when the connection fails.
        /// </summary>
        public void TVTMediasDatabaseDeleteSQL(int id,int mode,int mdbId=0)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            TVT.AjouteDebug("TVTMediasDatabaseDelete id=" + id.ToString() +" mode=" + mode.ToString() + " mdbId=" + mdbId.ToString());
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "";
                    // Mode 1 removes rows still flagged recordId 0. Mode 2 removes one mediaId and
                    // dataBaseId pair, using id as the mediaId. Mode 3 removes every row for
                    // mdbId. Any other mode removes the row whose compteur is id.
                    switch (mode)
                    {
                        case 1:
                            // This sweep ignores id and mdbId. Together with
                            // TVTMediasDatabasedSetFlagSQL clearing all flags to 0 and
                            // createTVTMediasDatabasesSQL setting them back to 1, running clear,
                            // then create, then this delete keeps only the links touched in
                            // between.
                            sqlStatement = "DELETE FROM MediasDatabases WHERE MediasDatabases.recordId=0;";
                            break;
                        case 2:
                            sqlStatement = "DELETE FROM MediasDatabases WHERE MediasDatabases.mediaId=" + id.ToString() + " AND  MediasDatabases.dataBaseId=" + mdbId.ToString() + ";";
                            break;
                        case 3:
                            // Only mdbId is used here, and id is ignored.
                            sqlStatement = "DELETE FROM MediasDatabases WHERE MediasDatabases.dataBaseId='" + mdbId.ToString() +"';";
                            break;
                        default:
                            // In the default case, id is a compteur, not a mediaId.
                            sqlStatement = "DELETE FROM MediasDatabases WHERE MediasDatabases.compteur=" + id.ToString() + ";";
                            break;
                    }
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception eSql_Err)
            {
                // The failure is both recorded in error and logged.
                error = eSql_Err.Message;
                TVT.AjouteDebug("TVTMediasDatabaseDelete error=" + eSql_Err.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMediasDatabaseDelete: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Ajoute un nouveau TVTMediasDatabased
        /// </summary>
        public void TVTMediasDatabasedAddSQL(int mediaId, int databaseId)
        {
            // Inserts one link with recordId 1, so a newly created link already counts as marked
            // and survives the recordId 0 sweep. The generated identity is not read back.
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "INSERT INTO MediasDatabases([mediaId],[dataBaseId],[recordId]) VALUES (";
                    sqlStatement += "'" + mediaId.ToString() + "',";
                    sqlStatement += "'" + databaseId.ToString() + "',";
                    // The value 1 matches the flag that TVTMediasDatabasedSetFlagSQL mode 1 sets
                    // on existing links.
                    sqlStatement += "'1');";
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                }
            }
            catch (System.Exception eSql_Err)
            {
                // This method only logs failures and leaves error unchanged, so callers that check
                // error will not see them.
                TVT.AjouteDebug("TVTMediasDatabasedAddSQL error=" + eSql_Err.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int diff1 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTMediasDatabaseAdd: duration of SQL: " + diff1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Sets the recordId flag on MediasDatabases rows. Mode 1 sets it to 1 on the row whose
        /// compteur is id, and any other mode resets it to 0 on every row, ignoring id. No duration
        /// is traced here.
        /// </summary>
        public void TVTMediasDatabasedSetFlagSQL(int mode, int id)
        {
            System.Data.SqlClient.SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlStatement = "";
                    // Mode 1 marks a single link as kept.
                    if (mode == 1)
                    {
                        sqlStatement = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='1' WHERE MediasDatabases.compteur=" + id.ToString() + ";"; 
                    }
                    else { 
                        // This statement has no WHERE clause, so it clears the flag on the whole
                        // table and prepares for the recordId 0 sweep.
                        sqlStatement = "UPDATE MediasDatabases SET MediasDatabases.[recordId]='0';";
                    }
                    System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(sqlStatement);
                    myCommand.Connection = myConnection;
                    int result = myCommand.ExecuteNonQuery();
                }
            }
            catch (System.Exception eSql_Err)
            {
                // As in TVTMediasDatabasedAddSQL, failures are only logged and error is left
                // unchanged.
                TVT.AjouteDebug("TVTMediasDatabasedSetFlagSQL error=" + eSql_Err.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
