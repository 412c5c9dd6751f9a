/*
 * Runs SQL Server commands against a local database through ADO.NET. It inserts an IPTV channel
 * and reads back its identity, reads the logical data and log file names from a backup file, wipes
 * most tables while keeping one company's rows, checks for and creates tables and columns, and
 * sets masterLevel on single rows. Methods without a connection argument open their own from
 * myConnectionString and close it in a finally block. The schema helpers take the caller's already
 * open connection by ref. Most methods catch exceptions and only record the message in error, so
 * callers must inspect error to detect failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region SQL Commands

        /// <summary>
        /// Inserts one IPTVChannels row from user and then writes the new identity value into
        /// user.compteur. A null name or logo is replaced with an empty string on the caller's
        /// object itself, so the object stays changed after the call. On failure error is set and
        /// compteur keeps its previous value.
        /// </summary>
        public void TVTIPTVChannelAddSQL(IPTVChannel user)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // Name and logo go in as the @name and @logo parameters. The number is
                    // appended to the text as a quoted literal taken from its ToString.
                    string sql_request = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (";

                    sql_request += "@name,";
                    sql_request += "@logo,";
                    sql_request = sql_request + "'" + user.number.ToString() + "');";

                    // The trace runs before the null checks; a null name concatenates as nothing,
                    // so the log line then ends right after the colon.
                    TVT.AjouteDebug("TVTIPTVChannelAdd:" + user.name);
                    // SqlClient treats a parameter whose Value is null as not supplied and fails
                    // the command, so empty strings are used instead.
                    if (user.name == null)
                    {
                        user.name = "";
                    }
                    if (user.logo == null)
                    {
                        user.logo = "";
                    }


                    SqlCommand command = new SqlCommand(sql_request);
                    // Both parameters are declared as NVarChar with size 50.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = user.name;
                    command.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 50).Value = user.logo;


                    command.Connection = conn;
                    command.ExecuteNonQuery();

                    // @@Identity is session-scoped, so it must run on the same still-open
                    // connection as the insert to see that row's identity.
                    sql_request = "Select @@Identity";
                    command.CommandText = sql_request;
                    // @@Identity comes back as a numeric (decimal) value, which is why
                    // Convert.ToInt32 is used rather than a direct cast.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                }
            }
            catch (Exception E)
            {
                // The exception is not rethrown; error is the only trace of the failure here, and
                // nothing is written to the debug log.
                error = E.Message;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is always closed
                // and disposed.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

        }


        /// <summary>
        /// Holds the logical names of the data file and the log file found in a backup. A property
        /// stays null when the backup lists no file of that type.
        /// </summary>
        class DatabaseFileList
        {
            public string DataName { get; set; }
            public string LogName { get; set; }
        }

        // Retrieves the DataName and LogName from a SQL Server backup file using RESTORE FILELISTONLY
        private DatabaseFileList GetDatabaseFileList(string connectionString, string localDatabasePath)
        {
            // Returns null only when an exception is caught, after logging it. If several rows
            // share a type, the last one read wins, because each match overwrites the property.
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    // The path is read by the SQL Server instance from its own file system, not by
                    // this process.
                    string query = "RESTORE FILELISTONLY FROM DISK = @localDatabasePath";

                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand(query, conn))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@localDatabasePath", localDatabasePath);

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            DatabaseFileList fileList = new DatabaseFileList();

                            while (reader.Read())
                            {
                                // Only rows of type D and L are used; rows of any other type are
                                // skipped.
                                switch (reader["Type"].ToString())
                                {
                                    case "D":  // Data file type
                                        fileList.DataName = reader["LogicalName"].ToString();
                                        break;
                                    case "L":  // Log file type
                                        fileList.LogName = reader["LogicalName"].ToString();
                                        break;
                                }
                            }

                            // Returning inside the using blocks still disposes the reader, the
                            // command and the connection on the way out.
                            return fileList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("GetDatabaseFileList error:" + error);
            }
            return null;
        }


        /// <summary>
        /// Empties every listed table except Companies and mainOptions, where only the rows of
        /// myCompanyID are kept. Each DELETE is its own command with no surrounding transaction.
        /// The first failing statement stops the sequence, leaving earlier tables already emptied
        /// and later ones untouched.
        /// </summary>
        public void resetDatabaseSQL(int myCompanyID)
        {
            SqlConnection conn = null;
            // Environment.TickCount turns negative once uptime passes Int32.MaxValue milliseconds.
            // Masking off the sign bit keeps the value non-negative: -5 & Int32.MaxValue gives
            // 2147483643.
            int startTick = Environment.TickCount & Int32.MaxValue;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // These statements share one open connection and run strictly in this order.
                    SqlCommand command = new SqlCommand("DELETE FROM MediaItems;");
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();

                    SqlCommand command_0 = new SqlCommand("DELETE FROM RensDate;");
                    command_0.Connection = conn;
                    command_0.ExecuteNonQuery();
                    command_0.Dispose();

                    SqlCommand command_1 = new SqlCommand("DELETE FROM RensNum;");
                    command_1.Connection = conn;
                    command_1.ExecuteNonQuery();
                    command_1.Dispose();

                    SqlCommand command_2 = new SqlCommand("DELETE FROM RensString;");
                    command_2.Connection = conn;
                    command_2.ExecuteNonQuery();
                    command_2.Dispose();

                    SqlCommand command_3 = new SqlCommand("DELETE FROM RensMemo;");
                    command_3.Connection = conn;
                    command_3.ExecuteNonQuery();
                    command_3.Dispose();

                    SqlCommand command_4 = new SqlCommand("DELETE FROM Schedules;");
                    command_4.Connection = conn;
                    command_4.ExecuteNonQuery();
                    command_4.Dispose();

                    SqlCommand command_5 = new SqlCommand("DELETE FROM ScheduleLevels;");
                    command_5.Connection = conn;
                    command_5.ExecuteNonQuery();
                    command_5.Dispose();

                    SqlCommand command_6 = new SqlCommand("DELETE FROM ScheduleGroups;");
                    command_6.Connection = conn;
                    command_6.ExecuteNonQuery();
                    command_6.Dispose();

                    SqlCommand command_7 = new SqlCommand("DELETE FROM ScheduleElements;");
                    command_7.Connection = conn;
                    command_7.ExecuteNonQuery();
                    command_7.Dispose();

                    SqlCommand command_8 = new SqlCommand("DELETE FROM ScheduleElementItems;");
                    command_8.Connection = conn;
                    command_8.ExecuteNonQuery();
                    command_8.Dispose();

                    // Keeps only the company being reset. For myCompanyID 3 the text becomes
                    // DELETE FROM Companies WHERE ((Companies.companyID)<>3);
                    SqlCommand command_9 = new SqlCommand("DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");");
                    command_9.Connection = conn;
                    command_9.ExecuteNonQuery();
                    command_9.Dispose();

                    SqlCommand command_10 = new SqlCommand("DELETE FROM users;");
                    command_10.Connection = conn;
                    command_10.ExecuteNonQuery();
                    command_10.Dispose();

                    SqlCommand command_11 = new SqlCommand("DELETE FROM logs;");
                    command_11.Connection = conn;
                    command_11.ExecuteNonQuery();
                    command_11.Dispose();

                    SqlCommand command_12 = new SqlCommand("DELETE FROM logsStats;");
                    command_12.Connection = conn;
                    command_12.ExecuteNonQuery();
                    command_12.Dispose();

                    SqlCommand command_13 = new SqlCommand("DELETE  FROM usersLog;");
                    command_13.Connection = conn;
                    command_13.ExecuteNonQuery();
                    command_13.Dispose();

                    SqlCommand command_14 = new SqlCommand("DELETE FROM usersOptions;");
                    command_14.Connection = conn;
                    command_14.ExecuteNonQuery();
                    command_14.Dispose();

                    // Options rows are filtered on company_ID, so only the rows of myCompanyID
                    // survive, as with Companies.
                    SqlCommand command_15 = new SqlCommand("DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");");
                    command_15.Connection = conn;
                    command_15.ExecuteNonQuery();
                    command_15.Dispose();

                    SqlCommand command_21 = new SqlCommand("DELETE FROM Journal;");
                    command_21.Connection = conn;
                    command_21.ExecuteNonQuery();
                    command_21.Dispose();

                    SqlCommand command_22 = new SqlCommand("DELETE FROM JournalModif;");
                    command_22.Connection = conn;
                    command_22.ExecuteNonQuery();
                    command_22.Dispose();

                    SqlCommand command_23 = new SqlCommand("DELETE FROM Jobs;");
                    command_23.Connection = conn;
                    command_23.ExecuteNonQuery();
                    command_23.Dispose();

                    SqlCommand command_24 = new SqlCommand("DELETE FROM masterDBKeywords;");
                    command_24.Connection = conn;
                    command_24.ExecuteNonQuery();
                    command_24.Dispose();

                    SqlCommand command_25 = new SqlCommand("DELETE FROM Computers;");
                    command_25.Connection = conn;
                    command_25.ExecuteNonQuery();
                    command_25.Dispose();

                    SqlCommand command_26 = new SqlCommand("DELETE FROM ComputersStates;");
                    command_26.Connection = conn;
                    command_26.ExecuteNonQuery();
                    command_26.Dispose();

                    SqlCommand command_27 = new SqlCommand("DELETE FROM ComputersProblems;");
                    command_27.Connection = conn;
                    command_27.ExecuteNonQuery();
                    command_27.Dispose();

                    SqlCommand command_28 = new SqlCommand("DELETE FROM databaseValidation;");
                    command_28.Connection = conn;
                    command_28.ExecuteNonQuery();
                    command_28.Dispose();

                    SqlCommand command_29 = new SqlCommand("DELETE FROM MediasDatabases;");
                    command_29.Connection = conn;
                    command_29.ExecuteNonQuery();
                    command_29.Dispose();
                    
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                // The error is logged and stored, and the method then returns normally.
                TVT.AjouteDebug("resetDatabaseCE: error:" + error);
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // The timing sits after the try/finally, so it is logged whether the reset succeeded
            // or not. With a start of 1000 and an end of 1350, the log shows 350ms.
            if (TVT.traceDuration == true)
            {
                int endTick = Environment.TickCount & Int32.MaxValue;
                int diff = endTick - startTick;
                TVT.AjouteDebug("resetDatabase: duration of SQL: " + diff.ToString() + "ms");
            }
        }


        /// <summary>
        /// Restrictions for the "Tables" schema collection are catalog, schema and table name in
        /// that order. The null entries match any catalog and schema, so a table with that name in
        /// any schema counts as existing. Exceptions propagate to the caller, and myConnection is
        /// never reassigned despite being passed by ref.
        /// </summary>
        public bool DoesTableExistSQL(ref SqlConnection myConnection, string tblName)
        {
            bool result = false;
            string[] restrictions = new string[3];
            restrictions[0] = null;
            restrictions[1] = null;
            restrictions[2] = tblName;


            // Connection must be valid and open
            var schema = myConnection.GetSchema("Tables", restrictions);

            // If there are no tables matching name, count will be 0, meaning that the table does
            // not exist. Otherwise, the table exists. 
            if (schema.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            // Releases the schema DataTable before the result is returned.
            schema.Dispose();
            return result;
        }


        /// <summary>
        /// Fill loads the column schema of the result even when the table has no rows, so an empty
        /// table still reports its columns. The connection must already be open. Exceptions
        /// propagate, and callers such as createFieldSQL catch them.
        /// </summary>
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, string tblName, string fldName)
        {
            bool result = false;
            DataTable table = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter("Select TOP 1 * from " + tblName, myConnection);

            // On an open connection Fill leaves it open; on a closed one it opens it and closes it
            // again afterwards.
            adapter.Fill(table);
            if (table.Columns.IndexOf(fldName) == -1)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            table.Dispose();
            return result;
        }


        /// <summary>
        /// Creates tableName with a single INTEGER identity primary key column named indexName,
        /// numbered from 1 in steps of 1, only when no table of that name exists. An existing table
        /// is left as it is, whatever its columns. Errors from the existence check or the CREATE
        /// are not caught here.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                SqlCommand command = new SqlCommand("CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);");
                command.Connection = myConnection;
                command.ExecuteNonQuery();
                command.Dispose();
            }
        }


        /// <summary>
        /// Adds a column only when DoesFieldExistSQL does not find it. fieldType is inserted
        /// verbatim, so "logo" with "NVARCHAR(50)" on IPTVChannels gives ALTER TABLE IPTVChannels
        /// ADD [logo] NVARCHAR(50); Any error, including one from the existence check, ends up in
        /// error and in the debug log.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (!DoesFieldExistSQL(ref myConnection, tableName, fieldName))
                {
                    SqlCommand command_2 = new SqlCommand("ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";");
                    command_2.Connection = myConnection;
                    command_2.ExecuteNonQuery();
                    command_2.Dispose();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                TVT.AjouteDebug(error);
            }
        }

        /// <summary>
        /// Sets masterLevel on the ScheduleLevels row whose compteur matches. Compteur 12 with
        /// level 2 gives SET ScheduleLevels.[masterLevel]='2' WHERE
        /// ((ScheduleLevels.[compteur])=12). When no row matches, nothing changes and no error is
        /// reported.
        /// </summary>
        public void updateSLLEltSQL(int compteur, int level)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // The level is written as a quoted literal, while compteur is compared as a
                    // bare number.
                    SqlCommand command = new SqlCommand("UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");");
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception E)
            {
                if (E.Message != null)
                {
                    TVT.AjouteDebug("updateSLLEltSQL error:" + E.Message);
                }
                // error is overwritten even when the debug line above is skipped.
                error = E.Message;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is always closed
                // and disposed.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

        }



        /// <summary>
        /// Same steps as updateSLLEltSQL, but applied to the MediaItems row whose compteur matches.
        /// The error text is prefixed with this method's own name in the debug log.
        /// </summary>
        public void updateMILEltSQL(int compteur, int level)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // For compteur 7 and level 1 the statement ends in SET
                    // MediaItems.[masterLevel]='1' WHERE ((MediaItems.[compteur])=7);
                    SqlCommand command = new SqlCommand("UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");");
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception E)
            {
                if (E.Message != null)
                {
                    TVT.AjouteDebug("updateMILEltSQL error:" + E.Message);
                }
                error = E.Message;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is always closed
                // and disposed.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

        }

        #endregion


    }

}
