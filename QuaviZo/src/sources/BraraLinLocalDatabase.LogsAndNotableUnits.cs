/*
 * Reads, writes and prunes SQL Server tables for event logs, per-user counter statistics and two
 * tables of notable units that share the CCFUniteNotable row type. Many operations come in pairs:
 * a wrapper opens its own connection, calls the overload that takes an open SqlConnection, then
 * closes and disposes that connection in finally. Reads use myConnectionStringRead and writes use
 * myConnectionString. Most failures are caught, stored in the shared error field and passed to
 * AjouteDebugSQL, so callers see an empty list or no effect rather than an exception;
 * logsInsertSQL and the connection-taking logsStatsInsertSQL instead let errors reach their
 * caller. Inserts fetch the new key with Select @@Identity on the same command and connection
 * right after the insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
   public partial class TVToolsLocalDatabase
    {
        #region logs

        /// <summary>
        /// Records one event row on a connection the caller owns and has opened, and returns the
        /// new identity. It returns 0 without writing when user is null or when idElt equals
        /// idUser. There is no try/catch here, so a closed connection or a failing insert throws to
        /// the caller.
        /// </summary>
        public int logsInsertSQL(SqlConnection myConnection, logs user)
        {
            if (user == null)
                return 0;
            // Rows whose element id equals their user id are skipped and reported as 0, the same
            // value a null input gives, so the caller cannot tell the two cases apart by the
            // result.
            if (user.idElt == user.idUser)
            {
                return 0;
            }
            String mySQL = "INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) VALUES (@type,@idElt,@idUser,@dt,@Param1,@Param2);";
            SqlCommand myCommand = new SqlCommand(mySQL);

            myCommand.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
            myCommand.Parameters.Add("@idElt", SqlDbType.Int).Value = user.idElt;
            myCommand.Parameters.Add("@idUser", SqlDbType.Int).Value = user.idUser;
            // The row time is stamped here with the application's local clock. logsCleanSQL later
            // compares this column against a cutoff taken from the same clock.
            myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
            // Size -1 sends the value as nvarchar(max). Null Param1 or Param2 become empty
            // strings, so this method never writes NULL into those columns.
            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The command is reused for the scalar query on the same connection straight after the
            // insert, so @@Identity reports the key created by that insert. The earlier parameters
            // stay attached, but the scalar query does not refer to them.
            mySQL = "Select @@Identity";
            myCommand.CommandText = mySQL;
            // @@Identity comes back as a numeric value (a decimal), which Convert.ToInt32 turns
            // into the int key.
            int returnValue = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return returnValue;
        }


        /// <summary>
        /// Wrapper that owns the connection for logsDeleteSQL. It opens a connection with
        /// myConnectionString, delegates, and in finally closes the connection if it is still open
        /// and disposes it. The overload already catches errors from the delete itself, so this
        /// catch mainly sees failures to build or open the connection.
        /// </summary>
        public void logsDeleteSQL(int id,int type, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsDeleteSQL(myConnection, id,type,mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsDeleteSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null )
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// mode 0 deletes every log of user id, mode 1 deletes the logs of element id and type,
        /// and mode 2 empties the table and ignores id and type. Any other mode leaves the command
        /// text empty; the exception that follows is caught and logged, and nothing is deleted.
        /// </summary>
        public void logsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                String mySQL = "";
                // Example: mode 1 with id 42 and type 3 deletes the rows whose idElt is 42 and
                // whose type is 3. Mode 0 with id 42 deletes the rows whose idUser is 42, whatever
                // their type.
                switch (mode)
                {
                    case 0:
                        mySQL = "DELETE FROM logs WHERE (((logs.idUser)=@id));";
                        break;
                    case 1:
                        mySQL = "DELETE FROM logs WHERE (((logs.idElt)=@id) AND ((logs.type)=@type));";
                        break;
                    case 2:
                        mySQL = "DELETE FROM logs;";
                        break;
                }


                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;

                // Only the parameters that the chosen statement names are bound: @id for modes 0
                // and 1, and @type for mode 1 alone. Mode 2 therefore sends a DELETE with no
                // parameters.
                if ((mode == 0) || (mode == 1))
                {
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                }
                if (mode == 1)
                {
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                }

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsDeleteSQL: duration of SQL: "+e.Message);
            }
        }

        /// <summary>
        /// Deletes every log row of one user on a connection the caller owns; the effect matches
        /// logsDeleteSQL with mode 0. Errors are caught, stored in error and logged, so the caller
        /// can detect a failure only through error.
        /// </summary>
        public void logsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                String mySQL = "DELETE FROM logs WHERE ((logs.idUser)=@user);";
                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@user", SqlDbType.Int).Value = user;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsDeleteAllSQL error:" + e.Message);
            }
        }

        /// <summary>
        /// Runs the periodic purge. It opens its own connection for logsCleanSQL(connection),
        /// closes it in finally, and only after that calls CleanupExpiredTokens and
        /// ViewbagCleanupExpiredEntriesSQL. The purge catches its own errors and this method
        /// catches open failures, so those two calls still run when the log purge fails.
        /// </summary>
        public void logsCleanSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsCleanSQL(myConnection);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsCleanSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            CleanupExpiredTokens();
            ViewbagCleanupExpiredEntriesSQL();
        }

        /// <summary>
        /// Deletes rows older than a fixed age from several tables in one pass. Logs go after 90
        /// days, ComputersStates and ComputersProblems after 60, logsStats after 365 and Journal
        /// after 60; EveryWhereTechniciens rows go once their EndDate has passed. All statements
        /// share one try, so the first failure stops the rest. For example, a Journal timeout
        /// leaves EveryWhereTechniciens untouched, while the deletes that already ran stay done.
        /// </summary>
        public void logsCleanSQL(SqlConnection myConnection)
        {
            try
            {
                String mySQL;
                SqlCommand myCommand;

                // The cutoff keeps the time of day. Example: called at 14:00, the cutoff is 14:00
                // ninety days earlier, so a log stamped 13:59 on that day is deleted and one
                // stamped 14:01 is kept, because the test is dt<=cutoff.
                DateTime maDate = DateTime.Now;
                maDate = maDate.AddDays(-90);

                mySQL = "DELETE FROM logs WHERE (logs.dt<=@maDate);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                // CommandTimeout is in seconds. A value of 300 gives each bulk delete five minutes
                // instead of the 30-second SqlCommand default.
                myCommand.CommandTimeout = 300;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();


                // maDate is rebuilt from DateTime.Now for each retention period instead of being
                // shifted from the previous cutoff. The 60-day value is used for both
                // ComputersStates and ComputersProblems.
                maDate = DateTime.Now;
                maDate = maDate.AddDays(-60);

                mySQL = "DELETE FROM ComputersStates WHERE (ComputersStates.stateDate<=@maDate);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.CommandTimeout = 300;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                mySQL = "DELETE FROM ComputersProblems WHERE (ComputersProblems.stateDate<=@maDate);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.CommandTimeout = 300;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // logsStats is kept for 365 days, longer than the 90 days for raw logs, so the
                // statistics rows remain after the events they sit beside are purged.
                maDate = DateTime.Now;
                maDate = maDate.AddDays(-365);

                mySQL = "DELETE FROM logsStats WHERE (logsStats.dt<=@maDate);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.CommandTimeout = 300;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                maDate = DateTime.Now;
                maDate = maDate.AddDays(-60);

                mySQL = "DELETE FROM Journal WHERE (Journal.connexionDate<=@maDate);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                // Journal gets 600 seconds, twice the timeout of the earlier deletes.
                myCommand.CommandTimeout = 600;

                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // This test uses the database server's GETDATE() rather than the application clock
                // used for the other cutoffs. Rows whose EndDate is NULL are never removed by this
                // statement.
                mySQL = "DELETE FROM EveryWhereTechniciens WHERE EndDate IS NOT NULL AND EndDate<GETDATE();";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.CommandTimeout = 600;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsCleanSQL error:" + e.Message);
            }
        }

        #endregion logs

        #region logsStats

        /// <summary>
        /// Reads statistics rows over the read connection string. If opening fails, the result is
        /// the empty list built here; otherwise it is whatever the overload returned. The overload
        /// catches its own errors, so a failing query also gives an empty or partial list, not an
        /// exception.
        /// </summary>
        public List<logsStats> getlogsStatsSQL(int id, int mode)
        {
            List<logsStats> solutions = new List<logsStats>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    solutions = getlogsStatsSQL(myConnection, id, mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
            }
            finally
            {

                if (myConnection != null )
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return solutions;
        }

        /// <summary>
        /// Only mode 0 has a query, which returns the rows of user id, oldest first. With any other
        /// mode the command text stays empty, ExecuteReader throws, and the catch returns an empty
        /// list. If reading fails part way through, the rows already added are returned.
        /// </summary>
        public List<logsStats> getlogsStatsSQL(SqlConnection myConnection, int id, int mode)
        {
            List<logsStats> solutions = new List<logsStats>();

            try
            {
                String mySQL ="";
                SqlDataReader myReader = null;


                SqlCommand myCommand;
                switch (mode)
                {
                    case 0:
                        mySQL = "SELECT * FROM logsStats WHERE (((logsStats.idUser)=@id)) ORDER BY logsStats.dt;";
                        break;
                }

                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    logsStats solution = new logsStats();

                    // Columns are read by position from SELECT *, so this mapping expects the
                    // table order id, idUser, dt, compteur1 to compteur4, Param1, Param2.
                    // Reordering the columns, or adding one before these, would misread them or
                    // throw. A NULL column leaves the field at the default it has after new
                    // logsStats().
                    if (!myReader.IsDBNull(0)) solution.id = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) solution.idUser = myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2)) solution.dt = myReader.GetDateTime(2);
                    if (!myReader.IsDBNull(3)) solution.compteur1 = myReader.GetInt32(3);
                    if (!myReader.IsDBNull(4)) solution.compteur2 = myReader.GetInt32(4);
                    if (!myReader.IsDBNull(5)) solution.compteur3 = myReader.GetInt32(5);
                    if (!myReader.IsDBNull(6)) solution.compteur4 = myReader.GetInt32(6);
                    if (!myReader.IsDBNull(7)) solution.Param1 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8)) solution.Param2 = myReader.GetString(8);

                    solutions.Add(solution);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
            }

            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
            }
            return solutions;
        }

        /// <summary>
        /// Inserts with its own connection and discards the new id that the overload returns. The
        /// overload has no try/catch, so insert errors land in this catch and are only logged.
        /// </summary>
        public void logsStatsInsertSQL(logsStats user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsStatsInsertSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsStatsInsertSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null )
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one statistics row and returns its identity, or returns 0 for a null user.
        /// Unlike logsInsertSQL, it stores the caller's dt instead of stamping the current time.
        /// Errors propagate to the caller.
        /// </summary>
        public int logsStatsInsertSQL(SqlConnection myConnection, logsStats user)
        {
            if (user == null)
                return 0;
            String mySQL = "INSERT INTO logsStats([idUser],[dt],[compteur1],[compteur2],[compteur3],[compteur4],[Param1],[Param2]) VALUES (@idUser,@dt,@compteur1,@compteur2,@compteur3,@compteur4,@Param1,@Param2);";
            SqlCommand myCommand = new SqlCommand(mySQL);

            myCommand.Parameters.Add("@idUser", SqlDbType.Int).Value = user.idUser;
            myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
            myCommand.Parameters.Add("@compteur1", SqlDbType.Int).Value = user.compteur1;
            myCommand.Parameters.Add("@compteur2", SqlDbType.Int).Value = user.compteur2;
            myCommand.Parameters.Add("@compteur3", SqlDbType.Int).Value = user.compteur3;
            myCommand.Parameters.Add("@compteur4", SqlDbType.Int).Value = user.compteur4;
            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            mySQL = "Select @@Identity";
            myCommand.CommandText = mySQL;
            int returnValue = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return returnValue;
        }


        /// <summary>
        /// Owns a connection for logsStatsDeleteSQL in the same way logsDeleteSQL(id, type, mode)
        /// does: open, delegate, then close if still open and dispose in finally.
        /// </summary>
        public void logsStatsDeleteSQL(int id, int type, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsStatsDeleteSQL(myConnection, id, type, mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsStatsDeleteSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same mode scheme as logsDeleteSQL, but on logsStats. In mode 1, id is
        /// matched against logsStats.id rather than a user or element column. For example, mode 1
        /// with id 7 and type 2 removes the rows whose id is 7 and whose type is 2. Any mode other
        /// than 0, 1 or 2 leaves the text empty; ExecuteNonQuery then throws and the catch logs it.
        /// </summary>
        public void logsStatsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                String mySQL = "";
                switch (mode)
                {
                    case 0:
                        mySQL = "DELETE FROM logsStats WHERE (((logsStats.idUser)=@id));";
                        break;
                    case 1:
                        mySQL = "DELETE FROM logsStats WHERE (((logsStats.id)=@id) AND ((logsStats.type)=@type));";
                        break;
                    case 2:
                        mySQL = "DELETE FROM logsStats;";
                        break;
                }


                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;

                if ((mode == 0) || (mode == 1))
                {
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                }
                if (mode == 1)
                {
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                }

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsStatsDeleteSQL: duration of SQL: " + e.Message);
            }
        }

        /// <summary>
        /// Removes every statistics row of one user on a connection the caller owns, with the same
        /// effect as logsStatsDeleteSQL mode 0. Errors are caught, stored in error and logged.
        /// </summary>
        public void logsStatsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                String mySQL = "DELETE FROM logsStats WHERE ((logsStats.idUser)=@user);";
                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;

                myCommand.Parameters.Add("@user", SqlDbType.Int).Value = user;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsStatsDeleteAllSQL error:" + e.Message);
            }
        }

       /// <summary>
       /// Returns notable units from CCFUniteNotables over the read connection. With id 0 and
       /// nbreJours 0 it returns all rows, newest first. With id 0 and a nonzero nbreJours it
       /// returns the rows dated from midnight nbreJours days back, newest first. With a nonzero id
       /// it returns the rows whose compteur equals id and ignores nbreJours. Errors give an empty
       /// or partial list.
       /// </summary>
       public List<CCFUniteNotable> getCCFUniteNotablesSQL(int id, int nbreJours)
        {
            List<CCFUniteNotable> solutions = new List<CCFUniteNotable>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String mySQL;
                    SqlCommand myCommand;
                    SqlDataReader myReader;



                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            mySQL = "SELECT * FROM CCFUniteNotables ORDER BY CCFUniteNotables.dt DESC;";
                            myCommand = new SqlCommand(mySQL);
                            myCommand.Connection = myConnection;
                        }
                        else
                        {
                            // The time of day is dropped before subtracting, so the window starts
                            // at midnight. Example: with nbreJours 7 at 15:30, the cutoff is
                            // midnight seven days before today, which covers today plus the seven
                            // whole days before it. A negative nbreJours moves the cutoff into the
                            // future.
                            DateTime maDate = DateTime.Now;
                            maDate = new DateTime(maDate.Year, maDate.Month, maDate.Day);
                            maDate = maDate.AddDays(-nbreJours);
                            mySQL = "SELECT * FROM CCFUniteNotables  WHERE (CCFUniteNotables.dt>=@maDate)  ORDER BY CCFUniteNotables.dt DESC;";
                            myCommand = new SqlCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                        }
                    }

                    else
                    {
                        // This branch has no ORDER BY, so if more than one row matches, the server
                        // decides their order.
                        mySQL = "SELECT * FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=@id));";
                        myCommand = new SqlCommand(mySQL);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    }



                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        CCFUniteNotable solution = new CCFUniteNotable();
                        // The ordinal reads expect the table column order compteur, Name, dt,
                        // unite, Objet, Color, styleText; this is the table's own order, not the
                        // column list the INSERT uses. A NULL value leaves the field at the
                        // default it has after new CCFUniteNotable().
                        if (!myReader.IsDBNull(0)) solution.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) solution.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) solution.dt = myReader.GetDateTime(2);
                        if (!myReader.IsDBNull(3)) solution.unite = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) solution.Objet = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) solution.Color = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) solution.styleText = myReader.GetInt32(6);
                        solutions.Add(solution);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return solutions;
        }



        /// <summary>
        /// Overwrites Name, dt, unite, Objet, Color and styleText of the row whose compteur equals
        /// user.compteur. A compteur with no matching row updates nothing and raises no error. Null
        /// strings are stored as empty strings. The Name and unite parameters are sized 255 and
        /// 512, and Objet is sent as nvarchar(max).
        /// </summary>
        public void CCFUniteNotableUpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String mySQL = "UPDATE CCFUniteNotables SET CCFUniteNotables.[Name]=@Name,CCFUniteNotables.[dt]=@dt,CCFUniteNotables.[unite]=@unite,CCFUniteNotables.[Objet]=@objet,CCFUniteNotables.[Color]=@Color,CCFUniteNotables.[styleText]=@styleText WHERE ((CCFUniteNotables.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(mySQL);

                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = user.unite ?? "";
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = user.Objet ?? "";
                    myCommand.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    myCommand.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;

                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    // Only the statement text reaches the debug log; the parameter values are not
                    // included.
                    AjouteDebugSQL("FloorsUpdateSQL:" + mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("CCFUniteNotableUpdateSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Empties CCFUniteNotables with an unconditional DELETE on its own write connection.
        /// CCFUniteNotables2 is not touched, and errors are only logged.
        /// </summary>
        public void CCFUniteNotableDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String mySQL = "DELETE FROM CCFUniteNotables;";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotableDeleteAllSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the rows whose compteur equals id. An id with no match deletes nothing, and
        /// nothing reports whether a row existed.
        /// </summary>
        public void CCFUniteNotableDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String mySQL = "DELETE FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=@id));";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotableDeleteSQ: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds a row and writes the new identity back into user.compteur, so the caller's object
        /// carries its key afterwards. The Name check runs after the connection is opened, and
        /// finally still closes the connection when that check returns early. A null user makes the
        /// check throw; the catch logs it.
        /// </summary>
        public void CCFUniteNotableAddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the exact empty string stops the insert, and compteur is then left
                    // unchanged. A null Name passes this check and is stored as an empty string by
                    // the parameter below.
                    if (user.Name == "")
                    {
                        return;
                    }

                    String mySQL = "INSERT INTO CCFUniteNotables([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@dt,@unite,@Objet);";
                    SqlCommand myCommand = new SqlCommand(mySQL);

                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    myCommand.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = user.unite ?? "";
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = user.Objet ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The identity is read on the same command and connection straight after the
                    // insert, which is what ties the key to the row just added.
                    mySQL = "Select @@Identity";
                    myCommand.CommandText = mySQL;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotableAddSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same query rules as getCCFUniteNotablesSQL, applied to CCFUniteNotables2 and
        /// mapped into the same CCFUniteNotable type. CCFUniteNotables2 therefore has to keep the
        /// column order compteur, Name, dt, unite, Objet, Color, styleText for the ordinal reads
        /// below to line up.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables2SQL(int id, int nbreJours)
        {
            List<CCFUniteNotable> solutions = new List<CCFUniteNotable>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    String mySQL;
                    SqlCommand myCommand;
                    SqlDataReader myReader;



                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            mySQL = "SELECT * FROM CCFUniteNotables2 ORDER BY CCFUniteNotables2.dt DESC;";
                            myCommand = new SqlCommand(mySQL);
                            myCommand.Connection = myConnection;
                        }
                        else
                        {
                            // Example: nbreJours 1 gives a cutoff of yesterday's midnight at any
                            // time of day, so today's and yesterday's rows are returned.
                            DateTime maDate = DateTime.Now;
                            maDate = new DateTime(maDate.Year, maDate.Month, maDate.Day);
                            maDate = maDate.AddDays(-nbreJours);
                            mySQL = "SELECT * FROM CCFUniteNotables2  WHERE (CCFUniteNotables2.dt>=@maDate)  ORDER BY CCFUniteNotables2.dt DESC;";
                            myCommand = new SqlCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = maDate;
                        }
                    }

                    else
                    {
                        mySQL = "SELECT * FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=@id));";
                        myCommand = new SqlCommand(mySQL);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    }



                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        CCFUniteNotable solution = new CCFUniteNotable();
                        if (!myReader.IsDBNull(0)) solution.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) solution.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) solution.dt = myReader.GetDateTime(2);
                        if (!myReader.IsDBNull(3)) solution.unite = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) solution.Objet = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) solution.Color = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) solution.styleText = myReader.GetInt32(6);
                        solutions.Add(solution);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getCCFUniteNotables2SQL: error=" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return solutions;
        }



        /// <summary>
        /// Mirrors CCFUniteNotableUpdateSQL for CCFUniteNotables2, except that here the statement
        /// text is logged before the command is built. A compteur not present in this table updates
        /// nothing and raises no error.
        /// </summary>
        public void CCFUniteNotable2UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String mySQL = "UPDATE CCFUniteNotables2 SET CCFUniteNotables2.[Name]=@Name,CCFUniteNotables2.[dt]=@dt,CCFUniteNotables2.[unite]=@unite,CCFUniteNotables2.[Objet]=@objet,CCFUniteNotables2.[Color]=@Color,CCFUniteNotables2.[styleText]=@styleText WHERE ((CCFUniteNotables2.compteur)=@compteur);";
                    AjouteDebugSQL("FloorsUpdateSQL:" + mySQL);
                    SqlCommand myCommand = new SqlCommand(mySQL);

                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = user.unite ?? "";
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = user.Objet ?? "";
                    myCommand.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    myCommand.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;

                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("CCFUniteNotable2UpdateSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Empties CCFUniteNotables2 on its own write connection and leaves CCFUniteNotables alone.
        /// Errors are only stored in error and logged.
        /// </summary>
        public void CCFUniteNotable2DeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String mySQL = "DELETE FROM CCFUniteNotables2;";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotable2DeleteAllSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the CCFUniteNotables2 rows whose compteur equals id. Nothing signals whether any
        /// row matched.
        /// </summary>
        public void CCFUniteNotable2DeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String mySQL = "DELETE FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=@id));";
                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotable2DeleteSQ: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Mirrors CCFUniteNotableAddSQL for CCFUniteNotables2. An exact empty Name skips the
        /// insert and leaves compteur unchanged; otherwise the identity produced by this table's
        /// insert is stored in user.compteur.
        /// </summary>
        public void CCFUniteNotable2AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (user.Name == "")
                    {
                        return;
                    }

                    String mySQL = "INSERT INTO CCFUniteNotables2([Name],[Color],[styleText],[dt],[unite],[Objet]) VALUES (@Name,@Color,@styleText,@dt,@unite,@Objet);";
                    SqlCommand myCommand = new SqlCommand(mySQL);

                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@Color", SqlDbType.Int).Value = user.Color;
                    myCommand.Parameters.Add("@styleText", SqlDbType.Int).Value = user.styleText;
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512).Value = user.unite ?? "";
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, -1).Value = user.Objet ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // As in the other inserts, @@Identity is read on the same connection straight
                    // after the insert, so it reports the key this insert created.
                    mySQL = "Select @@Identity";
                    myCommand.CommandText = mySQL;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(" CCFUniteNotable2AddSQL: error:" + error);
            }
            finally
            {

                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        #endregion logsStats
    }
}
