/*
 * Keeps several SQL Server tables for logs, statistics and three lists of CCFUniteNotable records,
 * reading and writing them through ADO.NET commands. Methods that take no connection open their
 * own, using myConnectionStringRead for reads and myConnectionString for writes, and they always
 * close and dispose it in a finally block. Overloads that take a SqlConnection expect it to be
 * open already and leave it open. Failures are not passed up: each method stores the exception
 * message in the shared error field, logs it through TVT.AjouteDebug, and returns whatever it has
 * built so far, such as an empty or partly filled list. When TVT.traceDuration is set, several
 * methods also log their elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Xml.Serialization;
using System.Data.SqlServerCe;
using System.Web.Configuration;
using System.Net.Security;
using System.Net.Cache;
using Azure.Core;
using Azure.Identity;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region logsSQL



        /// <summary>
        /// Deletes old rows from five tables on a connection the caller has already opened; it
        /// neither opens nor closes it. The deletes run one after another, so an exception in one
        /// skips all later ones, and rows already deleted stay deleted. The message then goes to
        /// error and the debug log.
        /// </summary>
        public void logsCleanSQL(SqlConnection myConnection)
        {
            try
            {

                // The cutoff keeps the time of day. At 14:30 now, any row stamped at or before
                // 14:30 sixty days earlier is removed. This same cutoff is reused for the next two
                // tables.
                System.DateTime dtm = DateTime.Now;
                dtm = dtm.AddDays(-60);
                // Because the filter uses <=, a row stamped exactly at the cutoff is also deleted.
                SqlCommand myCommand5 = new SqlCommand("DELETE FROM logs WHERE (logs.dt<=@maDate);");
                myCommand5.Connection = myConnection;
                // The timeout is set on each command, so each of the five statements gets its own
                // limit instead of sharing one.
                myCommand5.CommandTimeout = 300;   // 300 sec = 5min
                myCommand5.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtm;
                myCommand5.ExecuteNonQuery();
                myCommand5.Dispose();

                // ComputersStates is filtered on its stateDate column rather than dt, with the
                // same 60-day cutoff.
                SqlCommand myCommand6 = new SqlCommand("DELETE FROM ComputersStates WHERE (ComputersStates.stateDate<=@maDate);");
                myCommand6.Connection = myConnection;
                myCommand6.CommandTimeout = 300;   // 300 sec = 5min
                myCommand6.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtm;
                myCommand6.ExecuteNonQuery();
                myCommand6.Dispose();

                // ComputersProblems is also filtered on stateDate, again with the 60-day cutoff.
                SqlCommand myCommand7 = new SqlCommand("DELETE FROM ComputersProblems WHERE (ComputersProblems.stateDate<=@maDate);");
                myCommand7.Connection = myConnection;
                myCommand7.CommandTimeout = 300;   // 300 sec = 5min
                myCommand7.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtm;
                myCommand7.ExecuteNonQuery();
                myCommand7.Dispose();


                // logsStats 1 an
                dtm = DateTime.Now;
                // logsStats keeps a full year: the cutoff is 365 days before a fresh reading of
                // DateTime.Now.
                dtm = dtm.AddDays(-365);
                SqlCommand myCommand4 = new SqlCommand("DELETE FROM logsStats WHERE (logsStats.dt<=@maDate);");
                myCommand4.Connection = myConnection;
                myCommand4.CommandTimeout = 300;   // 300 sec = 5min
                myCommand4.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtm;
                myCommand4.ExecuteNonQuery();
                myCommand4.Dispose();



                // The cutoff is taken from Now again rather than reused. If the earlier deletes
                // were slow, this Journal cutoff is that much later than the first one.
                dtm = DateTime.Now;
                dtm = dtm.AddDays(-60);
                // Journal rows are matched on connexionDate. This statement gets the longest
                // timeout of the five.
                SqlCommand myCommand8 = new SqlCommand("DELETE FROM Journal WHERE (Journal.connexionDate<=@maDate);");
                myCommand8.Connection = myConnection;
                myCommand8.CommandTimeout = 600;   // 600 sec = 10min
                myCommand8.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtm;
                myCommand8.ExecuteNonQuery();
                myCommand8.Dispose();
            }
            catch (Exception e1)
            {
                // Only the last failure's message is kept in error, because each method overwrites
                // this field.
                error = e1.Message;
                TVT.AjouteDebug("logsCleanSQL error:"+error);
            }
        }
        
        /// <summary>
        /// Opens a read connection, hands it to the overload below, and always releases it in
        /// finally. If the connection cannot be opened, the empty list is returned and error holds
        /// the reason.
        /// </summary>
        public List<logsStats> getlogsStatsSQL(int id, int mode)
        {
            List<logsStats> Users = new List<logsStats>();
            SqlConnection myConnection = null;
            try
            {


                // A constructor call never yields null. This check therefore passes whenever the
                // constructor itself does not throw.
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    Users = getlogsStatsSQL(myConnection, id, mode);

                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("getlogsStatsSQL: error=" + error);

            }
            finally
            {
                // The connection is closed only if it reached the Open state, but it is disposed
                // in every case. This also covers the case where Open threw.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            return Users;
        }
        /// <summary>
        /// Reads the logsStats rows of one user on a connection that is already open, ordered by dt
        /// from oldest to newest. Only mode 0 builds a query here.
        /// </summary>
        public List<logsStats> getlogsStatsSQL(SqlConnection myConnection, int id, int mode)
        {
            List<logsStats> Users = new List<logsStats>();
            try
            {
                string mySQL = "";
                if (mode == 0)
                {
                    // The id goes into the text as an integer literal. For example, id 42 gives
                    // "...((logsStats.idUser)=42)) ORDER BY logsStats.dt;".
                    mySQL = "SELECT * FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + ")) ORDER BY logsStats.dt;";

                }

                SqlCommand myCommand1 = new SqlCommand(mySQL);
                myCommand1.Connection = myConnection;
                SqlDataReader myDataReader1 = myCommand1.ExecuteReader();
                while (myDataReader1.Read())
                {
                    logsStats user0 = new logsStats();
                    // Columns are read by position, 0 to 8: id, idUser, dt, compteur1 to
                    // compteur4, Param1, Param2. The table's column order must match. A NULL
                    // column leaves that field at its default in logsStats.
                    if (!myDataReader1.IsDBNull(0))
                    {
                        user0.id = myDataReader1.GetInt32(0);
                    }
                    if (!myDataReader1.IsDBNull(1))
                    {
                        user0.idUser = myDataReader1.GetInt32(1);
                    }
                    if (!myDataReader1.IsDBNull(2))
                    {
                        user0.dt = myDataReader1.GetDateTime(2);
                    }
                    if (!myDataReader1.IsDBNull(3))
                    {
                        user0.compteur1 = myDataReader1.GetInt32(3);
                    }
                    if (!myDataReader1.IsDBNull(4))
                    {
                        user0.compteur2 = myDataReader1.GetInt32(4);
                    }
                    if (!myDataReader1.IsDBNull(5))
                    {
                        user0.compteur3 = myDataReader1.GetInt32(5);
                    }
                    if (!myDataReader1.IsDBNull(6))
                    {
                        user0.compteur4 = myDataReader1.GetInt32(6);
                    }
                    if (!myDataReader1.IsDBNull(7))
                    {
                        user0.Param1 = myDataReader1.GetString(7);
                    }
                    if (!myDataReader1.IsDBNull(8))
                    {
                        user0.Param2 = myDataReader1.GetString(8);
                    }
                    Users.Add(user0);
                }
                // If a read throws partway through, the catch below still returns the rows already
                // added to Users.
                myDataReader1.Close();
                myDataReader1.Dispose();

            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("getlogsStatsSQL: error=" + error);

            }
            return Users;
        }
        /// <summary>
        /// Opens a write connection and inserts one row through the overload below. The new
        /// identity that overload returns is dropped here, so callers who need the id must use the
        /// overload directly.
        /// </summary>
        public void logsStatsInsertSQL(logsStats user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsStatsInsertSQL(myConnection, user);
                }

                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                
                TVT.AjouteDebug("logsStatsInsertSQL: error:"+error );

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
        /// Inserts one logsStats row and returns the identity value the server assigned. It has no
        /// catch of its own, so any SQL error reaches the caller, and the wrapper above catches it.
        /// A null user returns 0 without touching the database.
        /// </summary>
        public int logsStatsInsertSQL(SqlConnection myConnection, logsStats user)
        {
            if (user == null)
            {
                return 0;
            }
            string mySql =
                "INSERT INTO logsStats(" +
                "[idUser]" +
                ",[dt]" +
                ",[compteur1]" +
                ",[compteur2]" +
                ",[compteur3]" +
                ",[compteur4]" +
                ",[Param1]" +
                ",[Param2]" +
                ") VALUES (";
            // The integer fields are written as quoted literals. idUser 7 and compteur1 3 become
            // '7' and '3' in the VALUES list. The dt value and the text fields go as parameters.
            mySql = mySql + "'" + user.idUser.ToString() + "',";
            mySql = mySql + "@dt,";
            mySql = mySql + "'" + user.compteur1.ToString() + "',";
            mySql = mySql + "'" + user.compteur2.ToString() + "',";
            mySql = mySql + "'" + user.compteur3.ToString() + "',";
            mySql = mySql + "'" + user.compteur4.ToString() + "',";
            mySql = mySql + "@Param1,";
            mySql = mySql + "@Param2);";
            SqlCommand myCommandInsert = new SqlCommand(mySql);
            // dt is sent as a typed DateTime parameter, so no date text has to be formatted.
            myCommandInsert.Parameters.Add("@dt", SqlDbType.DateTime);
            myCommandInsert.Parameters["@dt"].Value = user.dt;
            // Param1 and Param2 are sent as NVarChar with size 4000. A null value in either is
            // converted to DBNull here.
            myCommandInsert.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
            myCommandInsert.Parameters["@Param1"].Value = (object)user.Param1 ?? DBNull.Value;
            myCommandInsert.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
            myCommandInsert.Parameters["@Param2"].Value = (object)user.Param2 ?? DBNull.Value;

            myCommandInsert.Connection = myConnection;
            myCommandInsert.ExecuteNonQuery();
            // @@Identity belongs to the session. Reusing the same command on the same connection
            // right after the insert keeps the query on that session. The parameters from the
            // insert stay attached but this text does not use them.
            mySql = "Select @@Identity";//can only update this field you just inserted
            myCommandInsert.CommandText = mySql;
            // ExecuteScalar returns the identity as a boxed number. Convert.ToInt32 turns it into
            // the int that is returned.
            int newID = Convert.ToInt32(myCommandInsert.ExecuteScalar());
            myCommandInsert.Dispose();
            return newID;
        }

        /// <summary>
        /// Opens a write connection and runs the mode-driven delete below. That method catches its
        /// own errors, so this catch only sees failures to open the connection.
        /// </summary>
        public void logsStatsDeleteSQL(int id, int type, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsStatsDeleteSQL(myConnection, id, type, mode);

                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug( "logsStatsDeleteSQL: error:"+error );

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
        /// Deletes logsStats rows chosen by mode on a connection that is already open. Any SQL
        /// failure is logged and swallowed, so the method gives no sign of how many rows, if any,
        /// were removed.
        /// </summary>
        public void logsStatsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                string mySql = "";
                // Mode 0 deletes every row of user id. Mode 1 deletes the row whose id and type
                // both match: id 5 with type 2 gives "...id)=5) AND ((logsStats.type)=2))". Mode 2
                // empties the table and ignores id and type.
                switch (mode)
                {
                    case 0:   // id utilisateur
                        mySql = "DELETE FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + "));";
                        break;
                    case 1:    // id logstat + type
                        mySql = "DELETE FROM logsStats WHERE (((logsStats.id)=" + id.ToString() + ") AND ((logsStats.type)=" + type.ToString() + "));";
                        break;
                    case 2:     // tous
                        mySql = "DELETE FROM logsStats;";
                        break;
                }

                SqlCommand myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("logsStatsDeleteSQL: duration of SQL: " + e1.Message);
                return;
            }
        }


        /// <summary>
        /// Deletes all logsStats rows of one user on the caller's open connection. This has the
        /// same effect as mode 0 of logsStatsDeleteSQL.
        /// </summary>
        public void logsStatsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {

                string mySql = "DELETE FROM logsStats WHERE ((logsStats.idUser)=" + user.ToString() + ");";

                SqlCommand myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("logsStatsDeleteAllSQL error:" + e1.Message);
                return;
            }
        }

       
        #endregion

        /// <summary>
        /// Loads CCFUniteNotables rows. With id 0 it returns all rows, or only those from the last
        /// nbreJours days, newest first. With a nonzero id it returns only rows whose compteur
        /// equals id. Errors yield the rows read so far, and the elapsed time is logged afterwards
        /// when tracing is on.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotablesSQL(int id, int nbreJours)
        {
            List<CCFUniteNotable> hots = new List<CCFUniteNotable>();
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit. The tick value therefore stays
            // non-negative after Environment.TickCount wraps to negative values.
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand1;
                    SqlDataReader myDataReader1;
                    // An id of 0 selects the list mode. A nonzero nbreJours then narrows the list
                    // by date.
                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            // nbreJours 0 means no date limit: every row is returned, newest dt
                            // first.
                            myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables ORDER BY CCFUniteNotables.dt DESC;");
                            myCommand1.Connection = myConnection;
                        }
                        else
                        {
                            System.DateTime dt = System.DateTime.Now;
                            // Rebuilding the DateTime from year, month and day drops the time,
                            // giving midnight today.
                            dt = new System.DateTime(dt.Year, dt.Month, dt.Day);
                            // With nbreJours 7 at 14:30, the cutoff is midnight seven days ago.
                            // The result is today plus the seven full days before it, and rows
                            // exactly at midnight are included because the filter uses >=.
                            dt = dt.AddDays(-nbreJours);
                            myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables " +
                                " WHERE (CCFUniteNotables.dt>=@maDate) " +
                             " ORDER BY CCFUniteNotables.dt DESC;");

                            myCommand1.Connection = myConnection;
                            myCommand1.Parameters.Add("@maDate", SqlDbType.DateTime);
                            myCommand1.Parameters["@maDate"].Value = dt;
                        }
                    }
                    else
                    {
                        // A lookup by compteur has no ORDER BY. The list holds only the rows whose
                        // compteur equals id, or none.
                        myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=" + id.ToString() + "));");

                        myCommand1.Connection = myConnection;
                    }
                    myDataReader1 = myCommand1.ExecuteReader();
                    while (myDataReader1.Read())
                    {
                        CCFUniteNotable hot = new CCFUniteNotable();
                        // Mapping is by position: compteur, Name, dt, unite, Objet, Color,
                        // styleText. The same order is used by the other two CCFUniteNotable
                        // tables.
                        if (!myDataReader1.IsDBNull(0))
                        {
                            hot.compteur = myDataReader1.GetInt32(0);
                        }
                        if (!myDataReader1.IsDBNull(1))
                        {
                            hot.Name = myDataReader1.GetString(1);
                        }
                        if (!myDataReader1.IsDBNull(2))
                        {
                            hot.dt = myDataReader1.GetDateTime(2);
                        }

                        if (!myDataReader1.IsDBNull(3))
                        {
                            hot.unite = myDataReader1.GetString(3);
                        }

                        if (!myDataReader1.IsDBNull(4))
                        {
                            hot.Objet = myDataReader1.GetString(4);
                        }
                        if (!myDataReader1.IsDBNull(5))
                        {
                            hot.Color = myDataReader1.GetInt32(5);
                        }
                        if (!myDataReader1.IsDBNull(6))
                        {
                            hot.styleText = myDataReader1.GetInt32(6);
                        }
                        
                        hots.Add(hot);
                    }
                    myDataReader1.Close();
                    myDataReader1.Dispose();


                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: error=" + error);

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
            // This runs after finally, so the logged time includes opening and closing the
            // connection. It is logged even when the query failed.
            if (TVT.traceDuration)
            {
                // The difference of two masked tick counts gives milliseconds. For example, tc0
                // 1000 and a later reading of 1250 give 250.
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("getCCFUniteNotablesSQL: duration of SQL: " + tc1.ToString() + "ms");
            }
            return hots;
        }

        /// <summary>
        /// Overwrites the Name, dt, unite, Objet, Color and styleText columns of the
        /// CCFUniteNotables row whose compteur equals user.compteur. If no row matches, nothing
        /// changes and no error is reported.
        /// </summary>
        public void CCFUniteNotableUpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Color, styleText and compteur are built into the text from their integer
                    // values, while the four other columns use parameters. The WHERE clause is the
                    // only thing that chooses the row.
                    string mySql = "UPDATE CCFUniteNotables SET" +
                        " CCFUniteNotables.[Name]=@Name" +
                    ",CCFUniteNotables.[dt]=@dt" +
                    ",CCFUniteNotables.[unite]=@unite" +
                    ",CCFUniteNotables.[Objet]=@objet" +
                  ",CCFUniteNotables.[Color]='" + user.Color.ToString() + "'" +
                  ",CCFUniteNotables.[styleText]='" + user.styleText.ToString() + "'" +

                            " WHERE ((CCFUniteNotables.compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows the parameter placeholders, not their values, because
                    // the values are bound only afterwards.
                    TVT.AjouteDebug("FloorsUpdateSQL:" + mySql);

                    SqlCommand myCommand = new SqlCommand(mySql);
                    // The parameter sizes are 255 for Name, 512 for unite and 4000 for Objet.
                    // Insert uses the same sizes.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
                    myCommand.Parameters["@Name"].Value = user.Name;
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime);
                    myCommand.Parameters["@dt"].Value = user.dt;

                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512);
                    myCommand.Parameters["@unite"].Value = user.unite;
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, 4000);
                    myCommand.Parameters["@Objet"].Value = user.Objet;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("CCFUniteNotableUpdateSQL: error:" + error);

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
            if (TVT.traceDuration)
            {
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("CCFUniteNotableUpdateSQL: duration of SQL: " + tc1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes every row of CCFUniteNotables using a write connection. Failures are logged and
        /// not thrown.
        /// </summary>
        public void CCFUniteNotableDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySql = "DELETE FROM CCFUniteNotables;";

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotableDeleteAllSQL: error:" + error);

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
        /// Deletes the CCFUniteNotables row whose compteur equals id. An id with no matching row
        /// deletes nothing and raises no error.
        /// </summary>
        public void CCFUniteNotableDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySql = "DELETE FROM CCFUniteNotables WHERE (((CCFUniteNotables.compteur)=" + id.ToString() + "));";

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotableDeleteSQ: error:" + error);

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
        /// Inserts a CCFUniteNotable into CCFUniteNotables and writes the new identity back into
        /// user.compteur. The caller's object then refers to the stored row.
        /// </summary>
        public void CCFUniteNotableAddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // This check runs after the connection is open. An empty Name returns early
                    // with nothing inserted, and finally still closes the connection. Only the
                    // empty string is filtered here.
                    if (user.Name == "")
                    {
                        return;
                    }
                    string mySql =
                        "INSERT INTO CCFUniteNotables(" +
                        "[Name]" +
                        ",[Color]" +
                        ",[styleText]" +
                        ",[dt]" +
                        ",[unite]" +
                        ",[Objet]" +
                        ") VALUES (";
                    mySql = mySql + "@name,";
                    // Color and styleText go in as quoted literals. Color 3 and styleText 1 add
                    // "'3','1'," to the VALUES list.
                    mySql = mySql + "'" + user.Color.ToString() + "',";
                    mySql = mySql + "'" + user.styleText.ToString() + "',";
                    mySql = mySql + "@dt,";
                    mySql = mySql + "@unite,";
                    mySql = mySql + "@Objet);";
                    SqlCommand myCommandInsert = new SqlCommand(mySql);
                    myCommandInsert.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
                    myCommandInsert.Parameters["@Name"].Value = user.Name;
                    myCommandInsert.Parameters.Add("@dt", SqlDbType.DateTime);
                    myCommandInsert.Parameters["@dt"].Value = user.dt;
                    myCommandInsert.Parameters.Add("@unite", SqlDbType.NVarChar, 512);
                    myCommandInsert.Parameters["@unite"].Value = user.unite;
                    myCommandInsert.Parameters.Add("@Objet", SqlDbType.NVarChar, 4000);
                    myCommandInsert.Parameters["@Objet"].Value = user.Objet;

                    myCommandInsert.Connection = myConnection;
                    myCommandInsert.ExecuteNonQuery();
                    mySql = "Select @@Identity";//can only update this field you just inserted
                    myCommandInsert.CommandText = mySql;
                    // The returned identity replaces whatever compteur the caller's object held.
                    // If the insert throws, this line is never reached and compteur stays
                    // unchanged.
                    user.compteur = Convert.ToInt32(myCommandInsert.ExecuteScalar());
                    myCommandInsert.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotableAddSQL: error:" + error);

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
//////////// uniteNotables2

        public List<CCFUniteNotable> getCCFUniteNotables2SQL(int id, int nbreJours)
        {
            // The CCFUniteNotables2 methods repeat the CCFUniteNotables ones, reading and writing
            // the same CCFUniteNotable class with the same column layout. Only the table name
            // differs.
            List<CCFUniteNotable> hots = new List<CCFUniteNotable>();
            SqlConnection myConnection = null;
            // The start tick is taken before the connection opens, so the logged duration covers
            // the whole call.
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand1;
                    SqlDataReader myDataReader1;
                    // An id of 0 lists rows, either all of them or only those within the day
                    // window. A nonzero id fetches rows by compteur.
                    if (id == 0)
                    {
                        if (nbreJours == 0)
                        {
                            myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables2 ORDER BY CCFUniteNotables2.dt DESC;");
                            myCommand1.Connection = myConnection;
                        }
                        else
                        {
                            System.DateTime dt = System.DateTime.Now;
                            // With nbreJours 1 at 09:00, the cutoff is midnight yesterday, so
                            // yesterday and today are returned. A negative value would put the
                            // cutoff in the future.
                            dt = new System.DateTime(dt.Year, dt.Month, dt.Day);
                            dt = dt.AddDays(-nbreJours);
                            myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables2 " +
                                " WHERE (CCFUniteNotables2.dt>=@maDate) " +
                             " ORDER BY CCFUniteNotables2.dt DESC;");

                            myCommand1.Connection = myConnection;
                            myCommand1.Parameters.Add("@maDate", SqlDbType.DateTime);
                            myCommand1.Parameters["@maDate"].Value = dt;
                        }
                    }
                    else
                    {
                        // id is written into the text as an integer, for example 12 as "=12".
                        myCommand1 = new SqlCommand("SELECT * FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=" + id.ToString() + "));");

                        myCommand1.Connection = myConnection;
                    }
                    myDataReader1 = myCommand1.ExecuteReader();
                    while (myDataReader1.Read())
                    {
                        CCFUniteNotable hot = new CCFUniteNotable();
                        // The seven columns are read by position, as for CCFUniteNotables. The
                        // columns of CCFUniteNotables2 must therefore be in the same order.
                        if (!myDataReader1.IsDBNull(0))
                        {
                            hot.compteur = myDataReader1.GetInt32(0);
                        }
                        if (!myDataReader1.IsDBNull(1))
                        {
                            hot.Name = myDataReader1.GetString(1);
                        }
                        if (!myDataReader1.IsDBNull(2))
                        {
                            hot.dt = myDataReader1.GetDateTime(2);
                        }

                        if (!myDataReader1.IsDBNull(3))
                        {
                            hot.unite = myDataReader1.GetString(3);
                        }

                        if (!myDataReader1.IsDBNull(4))
                        {
                            hot.Objet = myDataReader1.GetString(4);
                        }
                        if (!myDataReader1.IsDBNull(5))
                        {
                            hot.Color = myDataReader1.GetInt32(5);
                        }
                        if (!myDataReader1.IsDBNull(6))
                        {
                            hot.styleText = myDataReader1.GetInt32(6);
                        }

                        hots.Add(hot);
                    }
                    // The reader is closed before the connection is released in finally.
                    myDataReader1.Close();
                    myDataReader1.Dispose();


                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("getCCFUniteNotables2SQL: error=" + error);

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
            if (TVT.traceDuration)
            {
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("getCCFUniteNotables2SQL: duration of SQL: " + tc1.ToString() + "ms");
            }
            return hots;
        }

        /// <summary>
        /// Updates the CCFUniteNotables2 row with user.compteur, setting every editable column from
        /// user.
        /// </summary>
        public void CCFUniteNotable2UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only Name, dt, unite and Objet are parameters. Color, styleText and the key
                    // are written into the text from their integers.
                    string mySql = "UPDATE CCFUniteNotables2 SET" +
                        " CCFUniteNotables2.[Name]=@Name" +
                    ",CCFUniteNotables2.[dt]=@dt" +
                    ",CCFUniteNotables2.[unite]=@unite" +
                    ",CCFUniteNotables2.[Objet]=@objet" +
                  ",CCFUniteNotables2.[Color]='" + user.Color.ToString() + "'" +
                  ",CCFUniteNotables2.[styleText]='" + user.styleText.ToString() + "'" +

                            " WHERE ((CCFUniteNotables2.compteur)=" + user.compteur.ToString() + ");";
                    // The SQL text is logged before the command runs, so it appears in the log
                    // even when execution then fails.
                    TVT.AjouteDebug("FloorsUpdateSQL:" + mySql);

                    SqlCommand myCommand = new SqlCommand(mySql);
                    // The parameters are added under the same names as the placeholders in the SET
                    // clause.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
                    myCommand.Parameters["@Name"].Value = user.Name;
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime);
                    myCommand.Parameters["@dt"].Value = user.dt;

                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512);
                    myCommand.Parameters["@unite"].Value = user.unite;
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, 4000);
                    myCommand.Parameters["@Objet"].Value = user.Objet;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("CCFUniteNotable2UpdateSQL: error:" + error);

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
            if (TVT.traceDuration)
            {
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("CCFUniteNotable2UpdateSQL: duration of SQL: " + tc1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Empties CCFUniteNotables2 using a write connection. The CCFUniteNotables table is not
        /// touched.
        /// </summary>
        public void CCFUniteNotable2DeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySql = "DELETE FROM CCFUniteNotables2;";

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotable2DeleteAllSQL: error:" + error);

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
        /// Deletes from CCFUniteNotables2 by compteur. A missing id simply affects no rows.
        /// </summary>
        public void CCFUniteNotable2DeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySql = "DELETE FROM CCFUniteNotables2 WHERE (((CCFUniteNotables2.compteur)=" + id.ToString() + "));";

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotable2DeleteSQ: error:" + error);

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
        /// Inserts into CCFUniteNotables2 and copies the assigned identity into user.compteur. As
        /// with CCFUniteNotables, an empty Name is skipped after the connection has been opened.
        /// </summary>
        public void CCFUniteNotable2AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if (user.Name == "")
                    {
                        return;
                    }
                    string mySql =
                        "INSERT INTO CCFUniteNotables2(" +
                        "[Name]" +
                        ",[Color]" +
                        ",[styleText]" +
                        ",[dt]" +
                        ",[unite]" +
                        ",[Objet]" +
                        ") VALUES (";
                    mySql = mySql + "@name,";
                    mySql = mySql + "'" + user.Color.ToString() + "',";
                    mySql = mySql + "'" + user.styleText.ToString() + "',";
                    mySql = mySql + "@dt,";
                    mySql = mySql + "@unite,";
                    mySql = mySql + "@Objet);";
                    SqlCommand myCommandInsert = new SqlCommand(mySql);
                    myCommandInsert.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
                    myCommandInsert.Parameters["@Name"].Value = user.Name;
                    myCommandInsert.Parameters.Add("@dt", SqlDbType.DateTime);
                    myCommandInsert.Parameters["@dt"].Value = user.dt;
                    myCommandInsert.Parameters.Add("@unite", SqlDbType.NVarChar, 512);
                    myCommandInsert.Parameters["@unite"].Value = user.unite;
                    myCommandInsert.Parameters.Add("@Objet", SqlDbType.NVarChar, 4000);
                    myCommandInsert.Parameters["@Objet"].Value = user.Objet;

                    myCommandInsert.Connection = myConnection;
                    myCommandInsert.ExecuteNonQuery();
                    // The identity query runs on the same command and session right after the
                    // insert, so it returns the value created by this INSERT.
                    mySql = "Select @@Identity";//can only update this field you just inserted
                    myCommandInsert.CommandText = mySql;
                    // The caller reads the new key from user.compteur, because this method returns
                    // nothing.
                    user.compteur = Convert.ToInt32(myCommandInsert.ExecuteScalar());
                    myCommandInsert.Dispose();
                }
                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug(" CCFUniteNotable2AddSQL: error:" + error);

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

        
        //////////// uniteNotables3

        public List<CCFUniteNotable> getCCFUniteNotables3SQL(int id)
        {
            // Loads CCFUniteNotables3 rows. With id 0 it returns every row sorted by myorder, and
            // with any other id only rows whose compteur equals id. Unlike the other two tables
            // there is no day filter, and rows carry an extra order column.
            List<CCFUniteNotable> taches = new List<CCFUniteNotable>();
            SqlConnection myConnection = null;
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL;
                    if (id == 0)
                    {
                        // Ascending myorder decides the list order here, not dt.
                        mySQL = "SELECT * FROM CCFUniteNotables3 ORDER BY CCFUniteNotables3.myorder;";
                    }
                    else
                    {
                        mySQL = "SELECT * FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=" + id.ToString() + "));";
                    }
                    SqlCommand myCommand1 = new SqlCommand(mySQL);
                    myCommand1.Connection = myConnection;
                    SqlDataReader myDataReader1 = myCommand1.ExecuteReader();
                    while (myDataReader1.Read())
                    {
                        CCFUniteNotable tache = new CCFUniteNotable();
                        if (!myDataReader1.IsDBNull(0))
                        {
                            tache.compteur = myDataReader1.GetInt32(0);
                        }
                        if (!myDataReader1.IsDBNull(1))
                        {
                            tache.Name = myDataReader1.GetString(1);
                        }
                        if (!myDataReader1.IsDBNull(2))
                        {
                            tache.dt = myDataReader1.GetDateTime(2);
                        }
                        if (!myDataReader1.IsDBNull(3))
                        {
                            tache.unite = myDataReader1.GetString(3);
                        }

                        if (!myDataReader1.IsDBNull(4))
                        {
                            tache.Objet = myDataReader1.GetString(4);
                        }
                        if (!myDataReader1.IsDBNull(5))
                        {
                            tache.Color = myDataReader1.GetInt32(5);
                        }
                        if (!myDataReader1.IsDBNull(6))
                        {
                            tache.styleText = myDataReader1.GetInt32(6);
                        }
                        // Column 7 (myorder) fills the order field, which CCFUniteNotables and
                        // CCFUniteNotables2 rows do not read.
                        if (!myDataReader1.IsDBNull(7))
                        {
                            tache.order = myDataReader1.GetInt32(7);
                        }
                       
                        taches.Add(tache);
                    }
                    myDataReader1.Close();
                    myDataReader1.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("getCCFUniteNotables3SQL: error=" + error);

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
            // When tracing is on, the elapsed time is logged whether the query succeeded or
            // failed.
            if (TVT.traceDuration)
            {
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("getCCFUniteNotables3SQL: duration of SQL: " + tc1.ToString() + "ms");
            }
            return taches;
        }



        /// <summary>
        /// Updates the CCFUniteNotables3 row with user.compteur. Besides the fields written for the
        /// other two tables, it also stores user.order into myorder.
        /// </summary>
        public void CCFUniteNotable3UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            int tc0 = Environment.TickCount & Int32.MaxValue;  //debug Info
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // myorder is built in as a quoted integer. An order of 4 adds
                    // ",CCFUniteNotables3.[myorder]='4'" before the WHERE clause.
                    string mySql = "UPDATE CCFUniteNotables3 SET" +
                        " CCFUniteNotables3.[Name]=@Name" +
                    ",CCFUniteNotables3.[dt]=@dt" +
                    ",CCFUniteNotables3.[unite]=@unite" +
                    ",CCFUniteNotables3.[Objet]=@objet" +
                  ",CCFUniteNotables3.[Color]='" + user.Color.ToString() + "'" +
                  ",CCFUniteNotables3.[styleText]='" + user.styleText.ToString() + "'" +
                     ",CCFUniteNotables3.[myorder]='" + user.order.ToString() + "'" +
                            " WHERE ((CCFUniteNotables3.compteur)=" + user.compteur.ToString() + ");";
                    TVT.AjouteDebug("FloorsUpdateSQL:" + mySql);

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255);
                    myCommand.Parameters["@Name"].Value = user.Name;
                    myCommand.Parameters.Add("@dt", SqlDbType.DateTime);
                    myCommand.Parameters["@dt"].Value = user.dt;

                    myCommand.Parameters.Add("@unite", SqlDbType.NVarChar, 512);
                    myCommand.Parameters["@unite"].Value = user.unite;
                    myCommand.Parameters.Add("@Objet", SqlDbType.NVarChar, 4000);
                    myCommand.Parameters["@Objet"].Value = user.Objet;
                    myCommand.Connection = myConnection;
                    // The command affects at most the rows matching compteur. Zero matches gives
                    // no exception and nothing is logged.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

                return;
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TVT.AjouteDebug("CCFUniteNotableUpdate3SQL: error:" + error);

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
            // This timing block runs after finally, so it also measures a failed update.
            if (TVT.traceDuration)
            {
                int tc1 = (Environment.TickCount & Int32.MaxValue) - tc0;
                TVT.AjouteDebug("CCFUniteNotable3UpdateSQL: duration of SQL: " + tc1.ToString() + "ms");
            }
        }


    }

}
