/*
 * Reads and writes company and user rows in a SQL Server database for the partial
 * TVToolsLocalDatabase class. Each public method opens its own SqlConnection, using the read
 * connection string for queries and myConnectionString for updates, inserts and deletes, then
 * closes and disposes it in finally. Most methods do not rethrow failures: they put the message in
 * the shared error field, and readers return whatever they had collected, or null. Company
 * deletion goes through one recursive helper that walks sub-companies and then schedule, media and
 * user tables on a single connection owned by the caller, with a mode that limits how far it goes.
 * Every user row is mapped by one shared per-row reader method.
 */
namespace QuaviZo.sources
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Loads every row of Companies into CompaniesLevels objects, mapping columns by ordinal.
        /// The table's column order must therefore be 0 id, 1 name, 2 password, 3 level and 4
        /// register password.
        /// </summary>
        public List<CompaniesLevels> getCompaniesLevelsListSQL(int company_ID)
        {
            List<CompaniesLevels> companiesLevels = new List<CompaniesLevels>();
            SqlConnection myConnection = null;
            // Masking with 0x7fffffff clears the sign bit, so the start tick is never negative; a
            // raw TickCount of -5 becomes 2147483643. The end tick gets the same mask before the
            // subtraction that gives the milliseconds for the duration trace.
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                // Queries use the read connection string, while the update, insert and delete
                // methods below use myConnectionString.
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM Companies;");
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        CompaniesLevels cl = new CompaniesLevels();
                        // A NULL column is skipped, so that field keeps whatever default
                        // CompaniesLevels gives it.
                        if (!myReader.IsDBNull(0))
                        {
                            cl.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            cl.name = myReader.GetString(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            cl.password = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            cl.level = myReader.GetInt32(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            cl.passwordforRegister = myReader.GetString(4);
                        }
                        companiesLevels.Add(cl);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                // The traced duration covers opening the connection, running the query and reading
                // every row.
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + duration3.ToString() + "ms");
                }
                return companiesLevels;
            }
            catch (Exception ex)
            {
                // On any failure the message is kept in error and logged, and the rows read before
                // the failure are still returned. An empty list can therefore mean either no
                // companies or an error.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug(this.error);
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("getCompaniesLevelsList: duration of SQL: " + duration1.ToString() + "ms");
                }
                return companiesLevels;
            }
            finally
            {
                // Runs after both return paths, so the connection is closed and disposed whether
                // the method ended normally or through the catch.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the key column of the company whose companyID equals id to name, and sets key1 to
        /// the string '0'. A null or empty name stores an empty string.
        /// </summary>
        public void matruSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            string buffer;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only the integer id is written into the SQL text; the key value is bound
                    // through the @key parameter.
                    string myCommandString = "UPDATE Companies SET Companies.[key]=@key,Companies.[key1]='0'" + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(myCommandString);
                    if (name == null || name == "")
                    {
                        myCommand.Parameters.Add("@key", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // Parameter size is (length + 1) * 2, which is always larger than the
                        // string, so the whole value is sent; for "abcd" it is (4 + 1) * 2 = 10.
                        int buffer2 = name.Length;
                        int num = buffer2 + 1;
                        myCommand.Parameters.Add("@key", SqlDbType.NVarChar, num * 2).Value = name;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The error is stored and written to the debug log but not rethrown, and the
                // method returns nothing, so callers cannot tell whether the update ran.
                buffer = ex.Message;
                this.error = buffer;
                this.TELREVEX.AjouteDebug("matruCE: error = " + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Overwrites the Name and password of the Companies row whose companyID equals
        /// cl.compteur, taking both values from cl. Unlike the insert methods, it does not turn
        /// null values into empty strings before binding them.
        /// </summary>
        public void CompaniesRenameSQL(CompaniesLevels cl)
        {
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query99 = "UPDATE Companies SET Companies.[Name]=@Name,Companies.[password]=@password";
                    Query99 = Query99 + " WHERE ((Companies.companyID)=" + cl.compteur.ToString() + ");";
                    // The logged text contains the @Name and @password placeholders, not the
                    // actual values.
                    this.TELREVEX.AjouteDebug("CompaniesLevelsRename:" + Query99);
                    SqlCommand myCommand1 = new SqlCommand(Query99);
                    myCommand1.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = cl.name;
                    myCommand1.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = cl.password;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesRename: duration of SQL: " + duration3.ToString() + "ms");
                }
            }
            catch (Exception ex)
            {
                // The failure is stored in error, but nothing about it is written to the debug
                // log; only the duration is logged, and only when tracing is on.
                this.error = ex.Message;
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesRename: duration of SQL: " + duration1.ToString() + "ms");
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same update as CompaniesRenameSQL, but it takes the row id and new name directly and
        /// changes only Name, leaving password untouched.
        /// </summary>
        public void CompaniesLevelsRenameSQL(int id, string name)
        {
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query99 = "UPDATE Companies SET Companies.[Name]=@Name";
                    Query99 = Query99 + " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                    this.TELREVEX.AjouteDebug("CompaniesLevelsRename:" + Query99);
                    SqlCommand myCommand1 = new SqlCommand(Query99);
                    myCommand1.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + duration3.ToString() + "ms");
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsRename: duration of SQL: " + duration1.ToString() + "ms");
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Recursively removes a company level and the data tied to it, running every statement on
        /// the caller's already-open connection, which it neither opens nor closes. Any exception
        /// propagates to the caller. mode sets the depth: 0 also removes media, users, options and
        /// the Companies row; 1 keeps users, options and the row; 2 or more removes only schedule
        /// data. No transaction is used, so statements that ran before a failure stay applied.
        /// </summary>
        public void CompaniesLevelsDelete1SQL(ref SqlConnection myConnection, int id, int mode)
        {
            // Ids are buffered in a list and the reader is closed before any further command runs.
            // A SqlConnection allows only one open reader unless multiple active result sets are
            // enabled, so issuing the recursive commands while still reading would fail.
            List<int> labelIds = new List<int>();
            // Children are Companies rows whose master_companyID equals this id, and ordinal 0 is
            // read as the child's id.
            SqlCommand myCommand1 = new SqlCommand("SELECT * FROM Companies WHERE ((Companies.master_companyID)=" + id.ToString() + ");");
            myCommand1.Connection = myConnection;
            SqlDataReader myReader = myCommand1.ExecuteReader();
            while (myReader.Read())
            {
                int subLevelId = 0;
                if (!myReader.IsDBNull(0))
                {
                    subLevelId = myReader.GetInt32(0);
                }
                // A NULL or zero id is skipped, so no level is ever recursed into with id 0.
                if (subLevelId != 0)
                {
                    labelIds.Add(subLevelId);
                }
            }
            myReader.Close();
            myReader.Dispose();
            // Sub-levels are cleared depth first, with the same mode, before this level's own data
            // is touched. For a chain 1 → 2 → 3, level 3 is handled first, then 2, then 1.
            for (int i = 0; i < labelIds.Count; i++)
            {
                this.CompaniesLevelsDelete1SQL(ref myConnection, labelIds[i], mode);
            }
            labelIds = new List<int>();
            // Each schedule level owned by this company is handed to ScheduleLevelsDelete1SQL on
            // the same connection.
            SqlCommand myCommand2 = new SqlCommand("SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.company_ID)=" + id.ToString() + ");");
            myCommand2.Connection = myConnection;
            myReader = myCommand2.ExecuteReader();
            while (myReader.Read())
            {
                int scheduleLevelId = 0;
                if (!myReader.IsDBNull(0))
                {
                    scheduleLevelId = myReader.GetInt32(0);
                }
                if (scheduleLevelId != 0)
                {
                    labelIds.Add(scheduleLevelId);
                }
            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < labelIds.Count; i++)
            {
                this.ScheduleLevelsDelete1SQL(ref myConnection, labelIds[i]);
            }
            labelIds = new List<int>();
            // Group ids are collected first so that their element items can be deleted before the
            // groups themselves.
            SqlCommand myCommand3 = new SqlCommand("SELECT * FROM ScheduleGroups WHERE ((ScheduleGroups.company_ID)=" + id.ToString() + ");");
            myCommand3.Connection = myConnection;
            myReader = myCommand3.ExecuteReader();
            while (myReader.Read())
            {
                int groupId = 0;
                if (!myReader.IsDBNull(0))
                {
                    groupId = myReader.GetInt32(0);
                }
                if (groupId != 0)
                {
                    labelIds.Add(groupId);
                }
            }
            myReader.Close();
            myReader.Dispose();
            for (int i = 0; i < labelIds.Count; i++)
            {
                // A group's items are keyed by the negated group id, so group 12 has its items
                // deleted under SEID -12.
                SqlCommand myCommand4 = new SqlCommand("DELETE FROM ScheduleElementItems WHERE ((SEID)=" + (-labelIds[i]).ToString() + ");");
                myCommand4.Connection = myConnection;
                myCommand4.ExecuteNonQuery();
                myCommand4.Dispose();
            }
            // Removes all of this company's groups in one statement, after their items are gone.
            SqlCommand myCommand5 = new SqlCommand("DELETE FROM ScheduleGroups WHERE (((company_ID)=" + id.ToString() + "));");
            myCommand5.Connection = myConnection;
            myCommand5.ExecuteNonQuery();
            myCommand5.Dispose();
            // Reached only for mode 0 and 1.
            if (mode < 2)
            {
                SqlCommand myCommand6 = new SqlCommand("DELETE FROM MediaItems WHERE (((MediaItems.company_ID)=" + id.ToString() + "));");
                myCommand6.Connection = myConnection;
                myCommand6.ExecuteNonQuery();
                myCommand6.Dispose();
                // These clean-ups are not limited to this company. They delete any row in
                // RensDate, RensNum, RensString, RensMemo, masterDBKeywords or MediasDatabases
                // whose referenced id no longer appears in MediaItems.compteur, so rows orphaned
                // for any reason are removed too.
                SqlCommand myCommand7 = new SqlCommand("DELETE FROM RensDate WHERE numId NOT IN (SELECT compteur FROM MediaItems);");
                myCommand7.Connection = myConnection;
                myCommand7.ExecuteNonQuery();
                myCommand7.Dispose();
                SqlCommand myCommand8 = new SqlCommand("DELETE FROM RensNum WHERE numId NOT IN (SELECT compteur FROM MediaItems);");
                myCommand8.Connection = myConnection;
                myCommand8.ExecuteNonQuery();
                myCommand8.Dispose();
                SqlCommand myCommand9 = new SqlCommand("DELETE FROM RensString WHERE numId NOT IN (SELECT compteur FROM MediaItems);");
                myCommand9.Connection = myConnection;
                myCommand9.ExecuteNonQuery();
                myCommand9.Dispose();
                SqlCommand myCommand10 = new SqlCommand("DELETE FROM RensMemo WHERE numId NOT IN (SELECT compteur FROM MediaItems);");
                myCommand10.Connection = myConnection;
                myCommand10.ExecuteNonQuery();
                myCommand10.Dispose();
                SqlCommand myCommand11 = new SqlCommand("DELETE FROM masterDBKeywords WHERE databaseID NOT IN (SELECT compteur FROM MediaItems);");
                myCommand11.Connection = myConnection;
                myCommand11.ExecuteNonQuery();
                myCommand11.Dispose();
                // A MediasDatabases row is deleted if either of its two ids is missing from
                // MediaItems.
                SqlCommand myCommand12 = new SqlCommand("DELETE FROM MediasDatabases WHERE dataBaseId NOT IN (SELECT compteur FROM MediaItems) OR mediaId NOT IN (SELECT compteur FROM MediaItems);");
                myCommand12.Connection = myConnection;
                myCommand12.ExecuteNonQuery();
                myCommand12.Dispose();
            }
            // Only mode 0 deletes users, mainOptions and the Companies row itself, and these run
            // last, after all dependent data.
            if (mode < 1)
            {
                SqlCommand myCommand13 = new SqlCommand("DELETE FROM users WHERE (((users.company_ID)=" + id.ToString() + "));");
                myCommand13.Connection = myConnection;
                myCommand13.ExecuteNonQuery();
                myCommand13.Dispose();
                SqlCommand myCommand14 = new SqlCommand("DELETE FROM mainOptions WHERE (((mainOptions.company_ID)=" + id.ToString() + "));");
                myCommand14.Connection = myConnection;
                myCommand14.ExecuteNonQuery();
                myCommand14.Dispose();
                SqlCommand myCommand15 = new SqlCommand("DELETE FROM Companies WHERE (((Companies.companyID)=" + id.ToString() + "));");
                myCommand15.Connection = myConnection;
                myCommand15.ExecuteNonQuery();
                myCommand15.Dispose();
            }
        }

        /// <summary>
        /// Fully deletes company id and its sub-levels (mode 0), but only when the Companies table
        /// holds at least two rows. Returns false without deleting when it does not or when
        /// counting failed, and true otherwise, even if the deletion itself threw.
        /// </summary>
        public bool CompaniesLevelsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            int countofcompanies = 0;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM Companies;");
                    myCommand.Connection = myConnection;
                    // CloseConnection makes closing the reader close the connection too, so the
                    // finally block finds it already closed and only disposes it.
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        countofcompanies++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (this.TELREVEX.traceDuration)
            {
                int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                this.TELREVEX.AjouteDebug("CompaniesLevelsDelete: duration of SQL: " + duration3.ToString() + "ms");
            }
            // Every Companies row is counted, sub-levels included. An exception while counting is
            // swallowed without setting error and leaves the count at 0, so the method returns
            // false exactly as it does for one row; with 2 or more rows deletion goes ahead.
            if (countofcompanies < 2)
            {
                return false;
            }
            try
            {
                // A fresh connection is needed because the first one was closed and disposed; the
                // same variable is reused.
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.CompaniesLevelsDelete1SQL(ref myConnection, id, 0);
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // This duration is measured from the method's start, so it includes the counting
            // phase.
            if (this.TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & 0x7fffffff) - TickCount;
                this.TELREVEX.AjouteDebug("CompaniesLevelsDelete suite: duration of SQL: " + duration.ToString() + "ms");
            }
            return true;
        }

        /// <summary>
        /// Runs the recursive delete on a fresh connection with the caller's mode. With mode 1 or 2
        /// the company row survives and only its content is emptied, while mode 0 acts like
        /// CompaniesLevelsDeleteSQL without the two-row check.
        /// </summary>
        public void CompaniesLevelsClearSQL(int id, int mode)
        {
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.CompaniesLevelsDelete1SQL(ref myConnection, id, mode);
                }
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + duration3.ToString() + "ms");
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + duration1.ToString() + "ms");
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a child row into Companies with the given name and master_companyID set to
        /// master, which is the link CompaniesLevelsDelete1SQL follows when it recurses.
        /// </summary>
        public void CompaniesLevelsAddSubLevelSQL(int master, string name)
        {
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // master is written into the SQL text as a quoted literal, while the name is
                    // bound as a parameter.
                    string Query99 = "INSERT INTO Companies([Name],[master_companyID]) VALUES (" + "@Name," + "'" + master.ToString() + "');";
                    // Logged before the null check; concatenating a null name puts nothing in the
                    // log text.
                    this.TELREVEX.AjouteDebug("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    // A null name is stored as an empty string.
                    if (name == null)
                    {
                        name = "";
                    }
                    SqlCommand myCommand1 = new SqlCommand(Query99);
                    myCommand1.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + duration3.ToString() + "ms");
                }
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + duration1.ToString() + "ms");
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a top-level company with the given name and password and no master_companyID.
        /// Null arguments become empty strings.
        /// </summary>
        public void CompaniesAddNewCompanySQL(string name, string password)
        {
            // Created outside the try, so an exception from the constructor reaches the caller
            // instead of being stored in error.
            SqlConnection myConnection = new SqlConnection(this.myConnectionString);
            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query99 = "INSERT INTO Companies([Name],[password]) VALUES (" + "@Name," + "@password);";
                    if (name == null)
                    {
                        name = "";
                    }
                    if (password == null)
                    {
                        password = "";
                    }
                    SqlCommand myCommand1 = new SqlCommand(Query99);
                    // No size is given, so SqlParameter infers it from the length of the value.
                    myCommand1.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                    myCommand1.Parameters.Add("@password", SqlDbType.NVarChar).Value = password;
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors are stored in error only, with no debug log entry.
                this.error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a TELREVEXUser from the current row of a reader the caller has already advanced
        /// with Read; it neither advances nor closes the reader. Columns are mapped by ordinal 0 to
        /// 41, so it relies on SELECT * returning the users columns in exactly that order, and NULL
        /// columns leave the object's defaults.
        /// </summary>
        public TELREVEXUser getTELREVEXUserSQLOne(SqlDataReader myReader, bool import)
        {
            TELREVEXUser TVTU = new TELREVEXUser();
            if (!myReader.IsDBNull(0))
            {
                TVTU.Compteur = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                TVTU.Name = myReader.GetString(1);
            }
            // import chooses which column supplies Password: ordinal 2 when true, ordinal 24 when
            // false. The other column is ignored.
            if (import && !myReader.IsDBNull(2))
            {
                TVTU.Password = myReader.GetString(2);
            }
            if (!myReader.IsDBNull(3))
            {
                TVTU.Groupe = myReader.GetInt32(3);
            }
            if (!myReader.IsDBNull(4))
            {
                TVTU.email = myReader.GetString(4);
            }
            if (!myReader.IsDBNull(5))
            {
                TVTU.info = myReader.GetString(5);
            }
            if (!myReader.IsDBNull(6))
            {
                TVTU.company_ID = myReader.GetInt32(6);
            }
            if (!myReader.IsDBNull(7))
            {
                TVTU.startingLevel = myReader.GetInt32(7);
            }
            if (!myReader.IsDBNull(8))
            {
                TVTU.rightString = myReader.GetString(8);
            }
            if (!myReader.IsDBNull(9))
            {
                TVTU.startingLevelDesigns = myReader.GetInt32(9);
            }
            if (!myReader.IsDBNull(10))
            {
                TVTU.startingLevelVideos = myReader.GetInt32(10);
            }
            if (!myReader.IsDBNull(11))
            {
                TVTU.startingLevelGroups = myReader.GetInt32(11);
            }
            if (!myReader.IsDBNull(12))
            {
                TVTU.startingLevelTemplates = myReader.GetInt32(12);
            }
            if (!myReader.IsDBNull(13))
            {
                TVTU.flag = myReader.GetInt32(13);
            }
            if (!myReader.IsDBNull(14))
            {
                TVTU.startingLevelTemplates1 = myReader.GetString(14);
            }
            if (!myReader.IsDBNull(15))
            {
                TVTU.Admin = myReader.GetInt32(15);
            }
            if (!myReader.IsDBNull(16))
            {
                TVTU.referencedUser = myReader.GetInt32(16);
            }
            if (!myReader.IsDBNull(17))
            {
                TVTU.startingLevelDatabase = myReader.GetInt32(17);
            }
            if (!myReader.IsDBNull(18))
            {
                TVTU.startingLevelTemplates1b = myReader.GetInt32(18);
            }
            if (!myReader.IsDBNull(19))
            {
                TVTU.dashboardNum = myReader.GetInt32(19);
            }
            if (!myReader.IsDBNull(20))
            {
                TVTU.startingLevelDashboard = myReader.GetInt32(20);
            }
            if (!myReader.IsDBNull(21))
            {
                TVTU.startingLevelMessage = myReader.GetInt32(21);
            }
            if (!myReader.IsDBNull(22))
            {
                TVTU.param1 = myReader.GetString(22);
            }
            if (!myReader.IsDBNull(23))
            {
                TVTU.param2 = myReader.GetString(23);
            }
            // Second half of the password choice. For a non-import read, a NULL at ordinal 24
            // leaves Password at its default even when ordinal 2 holds a value.
            if (!import && !myReader.IsDBNull(24))
            {
                TVTU.Password = myReader.GetString(24);
            }
            if (!myReader.IsDBNull(25))
            {
                TVTU.param4 = myReader.GetString(25);
            }
            if (!myReader.IsDBNull(26))
            {
                TVTU.param5 = myReader.GetString(26);
            }
            if (!myReader.IsDBNull(27))
            {
                TVTU.headLevelDesigns = myReader.GetInt32(27);
            }
            if (!myReader.IsDBNull(28))
            {
                TVTU.headLevelVideos = myReader.GetInt32(28);
            }
            if (!myReader.IsDBNull(29))
            {
                TVTU.headLevelTemplates = myReader.GetInt32(29);
            }
            if (!myReader.IsDBNull(30))
            {
                TVTU.headLevelDatabase = myReader.GetInt32(30);
            }
            if (!myReader.IsDBNull(31))
            {
                TVTU.headLevelTemplates1b = myReader.GetInt32(31);
            }
            if (!myReader.IsDBNull(32))
            {
                TVTU.headLevel = myReader.GetInt32(32);
            }
            if (!myReader.IsDBNull(33))
            {
                TVTU.bookingConfigurationNum = myReader.GetInt32(33);
            }
            if (!myReader.IsDBNull(34))
            {
                TVTU.startingLevelCommands = myReader.GetInt32(34);
            }
            if (!myReader.IsDBNull(35))
            {
                TVTU.startingLevelMD = myReader.GetInt32(35);
            }
            if (!myReader.IsDBNull(36))
            {
                TVTU.param6 = myReader.GetString(36);
            }
            if (!myReader.IsDBNull(37))
            {
                TVTU.param7 = myReader.GetString(37);
            }
            if (!myReader.IsDBNull(38))
            {
                TVTU.param8 = myReader.GetString(38);
            }
            if (!myReader.IsDBNull(39))
            {
                TVTU.userType = myReader.GetInt32(39);
            }
            if (!myReader.IsDBNull(40))
            {
                TVTU.var1 = myReader.GetInt32(40);
            }
            if (!myReader.IsDBNull(41))
            {
                TVTU.var2 = myReader.GetInt32(41);
            }
            // Runs after every column is read, so it receives the rightString from ordinal 8, or
            // the default when that column is NULL.
            TVTU.R.chargeRights(TVTU.rightString);
            return TVTU;
        }

        /// <summary>
        /// Returns all users of company_ID sorted by name. With type 1 it also requires Admin to
        /// equal id; for any other type, id is not used. import is passed on to the row mapper to
        /// choose the password column.
        /// </summary>
        public List<TELREVEXUser> getTELREVEXUserListSQL(int company_ID, bool import, int id = 0, int type = 0)
        {
            List<TELREVEXUser> telrevexUsers = new List<TELREVEXUser>();
            SqlConnection myConnection = null;
            int TickCount = Environment.TickCount & 0x7fffffff;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // For company 3 with type 0 the text becomes SELECT * FROM users WHERE
                    // ((users.company_ID)=3) ORDER BY users.name;
                    string Query99 = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID.ToString() + ") ORDER BY users.name;";
                    if (type == 1)
                    {
                        Query99 = "SELECT * FROM users WHERE (((users.company_ID)=" + company_ID.ToString() + ") AND ((users.Admin)=" + id.ToString() + ")) ORDER BY users.name;";
                    }
                    SqlCommand myCommand2 = new SqlCommand(Query99);
                    myCommand2.Connection = myConnection;
                    SqlDataReader myReader = myCommand2.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Each row is mapped while the reader is positioned on it, and the mapper
                        // does not move the reader.
                        TELREVEXUser tVTU = this.getTELREVEXUserSQLOne(myReader, import);
                        telrevexUsers.Add(tVTU);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                if (this.TELREVEX.traceDuration)
                {
                    int duration3 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("getTELREVEXUserList: duration of SQL: " + duration3.ToString() + "ms");
                }
                return telrevexUsers;
            }
            catch (Exception ex)
            {
                // The error is logged, and the users gathered before it are still returned.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug(this.error);
                if (this.TELREVEX.traceDuration)
                {
                    int duration1 = (Environment.TickCount & 0x7fffffff) - TickCount;
                    this.TELREVEX.AjouteDebug("getTELREVEXUserList: duration of SQL: " + duration1.ToString() + "ms");
                }
                return telrevexUsers;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks a user up by the Name column, although the parameter and placeholder are called
        /// email. Only the first matching row is mapped; null is returned when nothing matches or
        /// an error occurs.
        /// </summary>
        public TELREVEXUser getTELREVEXUserFromNameSQL(string email)
        {
            SqlConnection myConnection = null;
            TELREVEXUser TVTU = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand2 = new SqlCommand("SELECT * FROM users WHERE (users.Name=@email);");
                    myCommand2.Connection = myConnection;
                    myCommand2.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = email;
                    SqlDataReader myReader = myCommand2.ExecuteReader();
                    // Only the first row is read. The query has no ORDER BY, so if several users
                    // share the value, the row returned depends on the database's order.
                    if (myReader.Read())
                    {
                        TVTU = this.getTELREVEXUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return TVTU;
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug(this.error);
                return TVTU;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Finds the first matching user, with mode choosing the filter: 0 matches email among
        /// ordinary users, 1 matches Name among ordinary users, 2 matches email with Admin equal to
        /// admin, and 3 matches email among userType 1 users. Returns null when no row matches or
        /// on error.
        /// </summary>
        public TELREVEXUser getTELREVEXUserSQL(string email, int mode = 0, int admin = 0)
        {
            SqlConnection myConnection = null;
            TELREVEXUser TVTU = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query99 = "";
                    switch (mode)
                    {
                        case 0:
                            // Rows whose userType is NULL count as ordinary users, the same as 0.
                            Query99 = "SELECT * FROM users WHERE users.email=@email AND (users.userType=0 OR users.userType IS NULL);";
                            break;
                        case 1:
                            Query99 = "SELECT * FROM users WHERE users.Name=@email AND (users.userType=0 OR users.userType IS NULL);";
                            break;
                        case 2:
                            // Only this mode uses admin, which is written into the SQL text, and
                            // it applies no userType filter.
                            Query99 = "SELECT * FROM users WHERE (users.email=@email AND users.Admin=" + admin.ToString() + ");";
                            break;
                        case 3:
                            Query99 = "SELECT * FROM users WHERE users.email=@email AND users.userType=1;";
                            break;
                    }
                    // For a mode outside 0 to 3 the command text stays empty, so execution throws
                    // and the catch records the error and returns null.
                    SqlCommand myCommand2 = new SqlCommand(Query99);
                    myCommand2.Connection = myConnection;
                    myCommand2.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = email;
                    SqlDataReader myReader = myCommand2.ExecuteReader();
                    if (myReader.Read())
                    {
                        TVTU = this.getTELREVEXUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return TVTU;
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug(this.error);
                return TVTU;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Fetches a single user by its Compteur id, with the password taken from ordinal 24.
        /// Returns null when there is no such row or on error.
        /// </summary>
        public TELREVEXUser getTELREVEXUserFromIdSQL(int id)
        {
            SqlConnection myConnection = null;
            TELREVEXUser TVTU = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand2 = new SqlCommand("SELECT * FROM users WHERE (users.Compteur=" + id.ToString() + ");");
                    myCommand2.Connection = myConnection;
                    SqlDataReader myReader = myCommand2.ExecuteReader();
                    if (myReader.Read())
                    {
                        TVTU = this.getTELREVEXUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return TVTU;
            }
            catch (Exception ex)
            {
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug(this.error);
                return TVTU;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
    }
}
