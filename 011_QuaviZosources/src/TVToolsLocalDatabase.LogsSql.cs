/*
 * Queries, inserts and deletes rows of the logs table, and a retention cleanup also prunes
 * ComputersStates, ComputersProblems, logsStats and Journal. Each connectionless overload opens
 * its own SqlConnection, delegates to the overload taking a connection, and disposes the
 * connection in finally. Queries use the read connection string and writes the other one. The
 * query overload picks its SQL text from an integer mode and must then attach exactly the date
 * parameters that text names, so its three mode switches have to stay in step. Comma-separated
 * user id lists pass through SafeIdList before being placed in an IN clause. Errors are caught,
 * stored in error and sent to AjouteDebugSQL, except in the insert overload taking a connection,
 * which lets them propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// @brief Passer par la base de donnees Locales
        /// @param id Identifiant à modifier
        public List<logs> getlogsSQL(int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
        {
            // Stays empty if opening the connection fails; the inner overload never throws, so its
            // list, possibly partial, is what comes back.
            List<logs> myResult = new List<logs>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    myResult = getlogsSQL(myConnection, id, type,mode,  dt,  dtEnd,InList);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myResult;
        }

        /// @brief Ne garder que les identifiants numériques d'une liste séparée par des virgules
        private static string SafeIdList(string InList)
        {
            // Order and duplicates are kept: "3,3,1" stays "3,3,1".
            List<string> ids = new List<string>();
            if (InList != null)
            {
                // Each piece is trimmed and kept only if int.TryParse accepts it, and it is
                // rewritten from the parsed value. For example, " 4, x,07,-2" becomes "4,7,-2".
                foreach (string part in InList.Split(','))
                {
                    int value;
                    if (int.TryParse(part.Trim(), out value)) ids.Add(value.ToString());
                }
            }
            // A null, empty or wholly non-numeric input gives an empty string. The caller's IN ()
            // is then rejected by the server, and the query's catch returns an empty list.
            return string.Join(",", ids);
        }

        public List<logs> getlogsSQL(SqlConnection myConnection, int id, int type, int mode, DateTime dt, DateTime dtEnd, string InList)
        {
            // Rows are added as they are read, so a failure during reading returns the rows
            // gathered until then.
            List<logs> myResult = new List<logs>();
            try
            {
                string Obligation1;


                // Modes 0 to 2 and 6 use no date. Modes 3 and 10 to 12 use @maDate only as a lower
                // bound, and modes 4 and 5 bound dt on both sides. Any other mode leaves the text
                // empty, and the execute call throws into the catch, which returns an empty list.
                switch (mode)
                {
                    case 0: // COntroleur
                            // Newest first. The other modes set no ORDER BY, so their row order is
                            // whatever the server returns.
                            Obligation1 = "SELECT * FROM logs WHERE logs.idUser=" + id.ToString() + " ORDER BY logs.dt DESC;";
                        break;
                    case 1: // Depuis l'elt
                        Obligation1 = "SELECT * FROM logs WHERE (((logs.idElt)=" + id.ToString() + ") AND ((logs.type)=" + type.ToString() + "));";
                        break;
                    case 2: //Tous sauf le guest
                        Obligation1 = "SELECT * FROM logs WHERE (logs.idUser<>0);";
                        break;
                    case 3: //Liste des operateurs utilisateurs a date selectionnée
                        // Selects one column only, which is why the reading loop treats modes 3
                        // and 5 apart.
                        Obligation1 = "SELECT DISTINCT idUser FROM logs WHERE logs.dt>=@maDate;";
                        break;
                    case 4: //Liste des operateurs utilisateurs a date selectionnée
                        // BETWEEN includes both ends, so rows stamped exactly at dt or dtEnd are
                        // returned.
                        Obligation1 = "SELECT * FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (" + SafeIdList(InList) + "));";
                        break;
                    case 5: //Liste des operateurs utilisateurs a date selectionnée
                        Obligation1 = "SELECT DISTINCT idUser FROM logs WHERE (logs.dt BETWEEN @maDate AND @maDateEnd) AND (logs.idUser IN (" + SafeIdList(InList) + "));";
                        break;
                    case 6: //Liste des operateurs utilisateurs d'un groupe
                        // Mode 6 ignores id, type and both dates.
                        Obligation1 = "SELECT * FROM logs WHERE logs.idUser IN (" + SafeIdList(InList) + ");";
                        break;
                    case 10: // COntroleur à la date
                        Obligation1 = "SELECT * FROM logs WHERE (((logs.idUser)=" + id.ToString() + ") AND ((logs.dt)>=@maDate));";
                        break;
                    case 11: // Depuis l'elt à une date
                        Obligation1 = "SELECT * FROM logs WHERE (((logs.idElt)=" + id.ToString() + ")  AND ((logs.dt)>=@maDate) AND ((logs.type)=" + type.ToString() + "));";
                        break;
                    case 12: //Tous sauf le guest
                        Obligation1 = "SELECT * FROM logs WHERE (logs.idUser<>0  AND ((logs.dt)>=@maDate));";
                        break;
                    default:
                        Obligation1 = "";
                        break;
                }
                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                // Must list every mode whose text contains @maDate. A mode added above with that
                // name but missing here fails at execution because the variable has no value.
                switch (mode)
                {
                    case 10:
                    case 11:
                    case 12:
                    case 3:
                    case 4:
                    case 5:
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        break;
                    default:
                        break;
                }

                // Only modes 4 and 5 have an upper bound, so only they get @maDateEnd.
                switch (mode)
                {
                    case 4:
                    case 5:
                        myCommand.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = dtEnd;
                        break;
                    default:
                        break;
                }

                {
                    SqlDataReader resultat = myCommand.ExecuteReader();
                    while (resultat.Read())
                    {
                        logs user = new logs();

                        // Modes 3 and 5 return DISTINCT idUser alone, so column 0 is the user id.
                        // The list then holds one logs object per distinct user, with every other
                        // field as a new logs has it.
                        if((mode==3) || (mode == 5))
                        {
                            if (resultat.IsDBNull(0) == false) { user.idUser = resultat.GetInt32(0); }
                        }
                        else
                        { 
                        // Read by ordinal, so SELECT * must yield id, type, idElt, idUser, dt,
                        // Param1 and Param2 in that order. A NULL column leaves the field
                        // untouched.
                        if (resultat.IsDBNull(0) == false) { user.id = resultat.GetInt32(0); }
                        if (resultat.IsDBNull(1) == false) { user.type = resultat.GetInt32(1); }
                        if (resultat.IsDBNull(2) == false) { user.idElt = resultat.GetInt32(2); }
                        if (resultat.IsDBNull(3) == false) { user.idUser = resultat.GetInt32(3); }
                        if (resultat.IsDBNull(4) == false) { user.dt = resultat.GetDateTime(4); }
                        if (resultat.IsDBNull(5) == false) { user.Param1 = resultat.GetString(5); }
                        if (resultat.IsDBNull(6) == false) { user.Param2 = resultat.GetString(6); }
                        }
                        myResult.Add(user);
                    }
                    resultat.Close();
                    resultat.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getlogsSQL: error=" + error);
            }
            return myResult;
        }


        /// <summary>
        /// The inserted id is discarded; failures show only in error and the debug text.
        /// </summary>
        public void logsInsertSQL(logs user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsInsertSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("logsInsertSQL: error:" + error);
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

        public int logsInsertSQL(SqlConnection myConnection, logs user)
        {
            if (user == null) return 0;
            // Returns 0 and writes nothing when user is null or when its idElt equals its idUser.
            if (user.idElt == user.idUser) return 0;
            string query;
            query = "INSERT INTO logs([type],[idElt],[idUser],[dt],[Param1],[Param2]) VALUES (";
            query += "'" + user.type.ToString() + "',";
            query += "'" + user.idElt.ToString() + "',";
            query += "'" + user.idUser.ToString() + "',";
            query += "@dt,";
            query += "@Param1,";
            query += "@Param2);";


            SqlCommand cmd = new SqlCommand(query);
            // The stored dt is the local time at insertion; user.dt is not used.
            cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = DateTime.Now;
            // A null Param1 or Param2 is sent as DBNull.Value, so the column receives NULL.
            cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
            cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            // Read on the same connection straight after the insert, because @@Identity gives the
            // last identity value generated in this session.
            query = "Select @@Identity";
            cmd.CommandText = query;
            int myResult = Convert.ToInt32(cmd.ExecuteScalar());
            cmd.Dispose();
            return myResult;
        }


        public void logsDeleteSQL(int id, int type, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    logsDeleteSQL(myConnection, id, type, mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("logsDeleteSQL: error:" + error);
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


        public void logsDeleteSQL(SqlConnection myConnection, int id, int type, int mode)
        {
            try
            {
                string Obligation1;

                // Mode 0 removes all rows of one idUser, mode 1 those matching both idElt and
                // type, and mode 2 every row. Other values leave the text empty, which the execute
                // call rejects into the catch.
                switch (mode)
                {
                    case 0:
                        Obligation1 = "DELETE FROM logs WHERE (((logs.idUser)=" + id.ToString() + "));";
                        break;
                    case 1:
                        Obligation1 = "DELETE FROM logs WHERE (((logs.idElt)=" + id.ToString() + ") AND ((logs.type)=" + type.ToString() + "));";
                        break;
                    case 2:
                        Obligation1 = "DELETE FROM logs;";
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
                AjouteDebugSQL("logsDeleteSQL: duration of SQL: " + e.Message);
            }
        }



        /// @brief Supprimer tous les logs d'un utilisateur
        /// @param myConnection  Connexion SQL 
        /// @param user utilisateur à supprimer 
        public void logsDeleteAllSQL(SqlConnection myConnection, int user)
        {
            try
            {
                string Obligation1;


                // Same filter as mode 0 of logsDeleteSQL, run on a connection the caller supplies
                // and keeps open.
                Obligation1 = "DELETE FROM logs WHERE ((logs.idUser)=" + user.ToString() + ");";

                SqlCommand myCommand = new SqlCommand(Obligation1);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("logsDeleteAllSQL error:" + e.Message);
            }
        }


        /// @brief Supprimer les logs trop vieux
        public void logsCleanSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                // Uses the write connection string, since the inner overload only deletes.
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
                this.AjouteDebugSQL("logsCleanSQL: error:" + error);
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

        public void logsCleanSQL(SqlConnection myConnection)
        {
            // The five deletes run in a fixed order inside one try with no transaction: logs,
            // ComputersStates, ComputersProblems, logsStats, then Journal. A failure skips the
            // deletes after it, while those already run stay done.
            try
            {
                DateTime dtNow = DateTime.Now;

                // Removes logs rows with dt at or before now minus 90 days. For example, a run at
                // noon removes everything logged up to noon 90 days earlier.
                dtNow = dtNow.AddDays(-90);
                SqlCommand myCommand = new SqlCommand("DELETE FROM logs WHERE (logs.dt<=@maDate);");
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtNow;
                // Each delete allows 300 seconds instead of the SqlCommand default of 30, and the
                // Journal delete allows 600.
                myCommand.CommandTimeout = 300;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                dtNow = DateTime.Now;
                // ComputersStates and ComputersProblems share this 60-day cutoff; the second
                // delete reuses dtNow unchanged.
                dtNow = dtNow.AddDays(-60);
                SqlCommand myCommand2 = new SqlCommand("DELETE FROM ComputersStates WHERE (ComputersStates.stateDate<=@maDate);");
                myCommand2.Connection = myConnection;
                myCommand2.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtNow;
                myCommand2.CommandTimeout = 300;
                myCommand2.ExecuteNonQuery();
                myCommand2.Dispose();

                SqlCommand myCommand4 = new SqlCommand("DELETE FROM ComputersProblems WHERE (ComputersProblems.stateDate<=@maDate);");
                myCommand4.Connection = myConnection;
                myCommand4.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtNow;
                myCommand4.CommandTimeout = 300;
                myCommand4.ExecuteNonQuery();
                myCommand4.Dispose();


                dtNow = DateTime.Now;
                // logsStats rows are kept for 365 days, longer than the other tables.
                dtNow = dtNow.AddDays(-365);
                SqlCommand myCommand3 = new SqlCommand("DELETE FROM logsStats WHERE (logsStats.dt<=@maDate);");
                myCommand3.Connection = myConnection;
                myCommand3.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtNow;
                myCommand3.CommandTimeout = 300;
                myCommand3.ExecuteNonQuery();
                myCommand3.Dispose();

                dtNow = DateTime.Now;
                dtNow = dtNow.AddDays(-60);
                // Journal is pruned on connexionDate, with a fresh 60-day cutoff taken from the
                // current time.
                SqlCommand myCommand5 = new SqlCommand("DELETE FROM Journal WHERE (Journal.connexionDate<=@maDate);");
                myCommand5.Connection = myConnection;
                myCommand5.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dtNow;
                myCommand5.CommandTimeout = 600;
                myCommand5.ExecuteNonQuery();
                myCommand5.Dispose();


            }
            catch (Exception e)
            {
                error = e.Message;
                this.AjouteDebugSQL("logsCleanSQL error:" + e.Message);
            }
        }




    }
}
