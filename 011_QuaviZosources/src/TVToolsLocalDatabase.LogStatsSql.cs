/*
 * Reads, inserts and deletes rows of the logsStats table in SQL Server, with each operation
 * offered as a pair of overloads. The overload without a connection opens its own SqlConnection
 * and hands it to the overload that takes one. It uses myConnectionStringRead for the query and
 * myConnectionString for writes, and it closes and disposes the connection in finally. The
 * wrappers catch any exception, store its message in the shared error field and pass a labelled
 * text to AjouteDebugSQL. The query and delete overloads that take a connection catch the same
 * way, while the insert overload that takes a connection lets its exceptions reach its caller. The
 * connection overloads can also run on a connection the caller already holds open, so several
 * steps can share it.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// @brief Passer par la base de donnees Locales
        /// @param mode 0 = par idUser
        public List<logsStats> getlogsStatsSQL(int id, int mode)
        {
            // Stays an empty list unless the inner call returns, so a failure in Open gives the
            // caller an empty list, never null.
            List<logsStats> myResult = new List<logsStats>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The inner overload catches its own errors, so what comes back may hold only
                    // the rows read before a failure.
                    myResult = getlogsStatsSQL(myConnection, id,  mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // Only an open connection is closed, but Dispose runs in every case, including
                    // when Open threw.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myResult;
        }

        public List<logsStats> getlogsStatsSQL(SqlConnection myConnection, int id,int mode)
        {
            // Rows are appended as they are read, so a failure part way returns the rows gathered
            // so far instead of throwing.
            List<logsStats> myResult = new List<logsStats>();
            try
            {
                string Obligation1="";

                // Only mode 0 builds a query. Any other mode leaves the text empty, the execute
                // call then throws, and the catch returns the still empty list.
                if (mode == 0)
                {
                    // For example, id 12 selects every row whose idUser is 12, oldest first by dt.
                    Obligation1 = "SELECT * FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + ")) ORDER BY logsStats.dt;";
                }

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                {
                    SqlDataReader resultat = myCommand.ExecuteReader();
                    while (resultat.Read())
                    {
                        logsStats user = new logsStats();


                        // Fields are read by ordinal, so this relies on SELECT * returning id,
                        // idUser, dt, compteur1 to compteur4, Param1 and Param2 in that order. A
                        // NULL column leaves that field as a new logsStats has it.
                        if (resultat.IsDBNull(0) == false) { user.id = resultat.GetInt32(0); }
                        if (resultat.IsDBNull(1) == false) { user.idUser = resultat.GetInt32(1); }
                        if (resultat.IsDBNull(2) == false) { user.dt = resultat.GetDateTime(2); }

                        if (resultat.IsDBNull(3) == false) { user.compteur1 = resultat.GetInt32(3); }
                        if (resultat.IsDBNull(4) == false) { user.compteur2 = resultat.GetInt32(4); }
                        if (resultat.IsDBNull(5) == false) { user.compteur3 = resultat.GetInt32(5); }
                        if (resultat.IsDBNull(6) == false) { user.compteur4 = resultat.GetInt32(6); }
                        if (resultat.IsDBNull(7) == false) { user.Param1 = resultat.GetString(7); }
                        if (resultat.IsDBNull(8) == false) { user.Param2 = resultat.GetString(8); }

                        myResult.Add(user);
                    }
                    resultat.Close();
                    resultat.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsStatsSQL: error=" + error);
            }
            return myResult;
        }


        /// <summary>
        /// The id returned by the inner overload is discarded here, and any failure only ends up in
        /// error and the debug text.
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
                this.AjouteDebugSQL("logsStatsInsertSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns 0 for a null user without touching the database; otherwise it returns the
        /// identity value read back after the insert.
        /// </summary>
        public int logsStatsInsertSQL(SqlConnection myConnection, logsStats user)
        {
            if (user == null) return 0;
            string query;
            // id is not in the column list. The integer fields are written inline as quoted text,
            // while dt and the two strings are passed as typed parameters.
            query = "INSERT INTO logsStats([idUser],[dt],[compteur1],[compteur2],[compteur3],[compteur4],[Param1],[Param2]) VALUES (";
            query += "'" + user.idUser.ToString() + "',";
            query +="@dt,";
            query += "'" + user.compteur1.ToString() + "',";
            query += "'" + user.compteur2.ToString() + "',";
            query += "'" + user.compteur3.ToString() + "',";
            query += "'" + user.compteur4.ToString() + "',";
            query += "@Param1,";
            query += "@Param2);";

            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = user.dt;
            cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
            cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            // @@Identity holds the last identity value generated in this session, so it must be
            // read on the same connection right after the insert. Reusing cmd keeps the earlier
            // parameters attached, but this text does not use them.
            query = "Select @@Identity";
            cmd.CommandText = query;
            int myResult = Convert.ToInt32(cmd.ExecuteScalar());
            cmd.Dispose();
            return myResult;
        }


        /// <summary>
        /// Uses the write connection string and gives the caller no sign of success or failure
        /// other than the error field.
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
                this.AjouteDebugSQL("logsStatsDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        public void logsStatsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                string Obligation1;

                // Mode 0 removes every row of one idUser, mode 1 the row matching both id and
                // type, and mode 2 every row in the table. Other values leave the text empty, so
                // the execute call throws into the catch.
                switch (mode)
                {
                    case 0:
                        Obligation1 = "DELETE FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + "));";
                        break;
                    case 1:
                        // type is used only by mode 1; the other modes ignore it.
                        Obligation1 = "DELETE FROM logsStats WHERE (((logsStats.id)=" + id.ToString() + ") AND ((logsStats.type)=" + type.ToString() + "));";
                        break;
                    case 2:
                        Obligation1 = "DELETE FROM logsStats;";
                        break;
                    default:
                        Obligation1 = "";
                        break;
                }

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("logsStatsDeleteSQL: duration of SQL: " + e.Message);
            }
        }


        /// @brief Supprimer toutes les logsStats d'un utilisateur
        /// @param myConnection  Connexion SQL 
        /// @param user utilisateur à supprimer 
        public void logsStatsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                string Obligation1;


                // Same filter as mode 0 of logsStatsDeleteSQL, but it runs only on a connection
                // the caller supplies, which is left open.
                Obligation1 = "DELETE FROM logsStats WHERE ((logsStats.idUser)=" + user.ToString() + ");";

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("logsStatsDeleteAllSQL error:" + e.Message);
            }
        }


    }
}
