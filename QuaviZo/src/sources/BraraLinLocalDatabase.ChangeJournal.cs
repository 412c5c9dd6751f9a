/*
 * Reads and writes a local SQL Server Compact database through three tables: a jobs table read
 * into encodeJob objects, a JournalModif table of per-machine lock and unlock entries keyed by
 * numID and type, and a Serveurs table matched by company name and key. Every method opens its own
 * SqlCeConnection (myConnectionStringRead for the journal and job queries, myConnectionString for
 * writes and all Serveurs access), catches any exception, and closes the connection in finally.
 * Failures are logged through TELREVEX.AjouteDebug or stored in the error field. The journal
 * methods are meant to be used in order: signaleChangementPourMediaItemCE opens an entry with done
 * 0 and returns its identity, finChangementPourMediaItemCE closes it with an unlockDate, and
 * verifieChangementPourMediaItemCE and chercheChangementsCE find other machines' entries by
 * comparing unlockDate with a given time. findServeurCE writes a Last Connexion string that
 * findServeur1CE later compares textually.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Globalization;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Reads every row of jobs into encodeJob objects, mapping columns by ordinal position 0 to
        /// 23. Returns null rather than an empty list when there are no rows or the query fails. If
        /// a row fails partway, the exception is logged and the rows already added are still
        /// returned.
        /// </summary>
        public System.Collections.Generic.List<encodeJob> chercheEncodeJobsCE()
        {
            // Stays null until the first row is read, so callers must test for null before
            // enumerating.
            System.Collections.Generic.List<encodeJob> l = null;
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick value is always 0 or
            // positive. Example: a start of 1000 and an end of 1250 give a logged duration of 250
            // ms.
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                TELREVEX.AjouteDebug("chercheEncodeJobsCE");
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // Because of SELECT *, the ordinals read below follow the column order of the
                    // jobs table. A column added or moved in the table shifts every later field.
                    myQuery = "SELECT * FROM jobs;";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;

                    SqlCeDataReader dbread1 = dbComm.ExecuteReader();
                    while (dbread1.Read())
                    {
                        TELREVEX.AjouteDebug("chercheEncodeJobsCE1");
                        if (l == null)
                        {
                            l = new System.Collections.Generic.List<encodeJob>();
                        }
                        encodeJob oj = new encodeJob();
                        // Each Get call is guarded by IsDBNull because the typed getters throw on
                        // DBNull; a null column leaves that field at whatever encodeJob sets by
                        // default. A column whose type does not match the getter throws and ends
                        // the loop through the catch.
                        if (!dbread1.IsDBNull(0)) oj._compteur = dbread1.GetInt32(0);
                        if (!dbread1.IsDBNull(1)) oj._typeJob = dbread1.GetInt32(1);
                        if (!dbread1.IsDBNull(2)) oj._doneJob = dbread1.GetInt32(2);
                        if (!dbread1.IsDBNull(3)) oj._errorJob = dbread1.GetString(3);
                        if (!dbread1.IsDBNull(4)) oj._numID = dbread1.GetInt32(4);
                        if (!dbread1.IsDBNull(5)) oj.creationDate = dbread1.GetDateTime(5);
                        if (!dbread1.IsDBNull(6)) oj.effectiveDate = dbread1.GetDateTime(6);
                        if (!dbread1.IsDBNull(7)) oj.s1 = dbread1.GetString(7);
                        if (!dbread1.IsDBNull(8)) oj.s2 = dbread1.GetString(8);
                        if (!dbread1.IsDBNull(9)) oj.s3 = dbread1.GetString(9);
                        if (!dbread1.IsDBNull(10)) oj.s4 = dbread1.GetString(10);
                        if (!dbread1.IsDBNull(11)) oj.s5 = dbread1.GetString(11);
                        if (!dbread1.IsDBNull(12)) oj.s6 = dbread1.GetString(12);
                        if (!dbread1.IsDBNull(13)) oj.s7 = dbread1.GetString(13);
                        if (!dbread1.IsDBNull(14)) oj.s8 = dbread1.GetString(14);
                        if (!dbread1.IsDBNull(15)) oj.v1 = dbread1.GetInt32(15);
                        if (!dbread1.IsDBNull(16)) oj.v2 = dbread1.GetInt32(16);
                        if (!dbread1.IsDBNull(17)) oj.v3 = dbread1.GetInt32(17);
                        if (!dbread1.IsDBNull(18)) oj.v4 = dbread1.GetInt32(18);
                        if (!dbread1.IsDBNull(19)) oj.v5 = dbread1.GetInt32(19);
                        if (!dbread1.IsDBNull(20)) oj.v6 = dbread1.GetInt32(20);
                        if (!dbread1.IsDBNull(21)) oj.v7 = dbread1.GetInt32(21);
                        if (!dbread1.IsDBNull(22)) oj.v8 = dbread1.GetInt32(22);
                        if (!dbread1.IsDBNull(23)) oj._user = dbread1.GetString(23);

                        TELREVEX.AjouteDebug("chercheEncodeJobsCE2");
                        l.Add(oj);
                    }
                    // The reader is closed before the finally block closes the connection.
                    dbread1.Close();
                    dbread1.Dispose();
                }
            }
            catch (Exception e1)
            {
                // The exception is swallowed; l is still returned, holding any rows added before
                // the failure.
                TELREVEX.AjouteDebug("chercheEncodeJobs error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Duration is logged only when traceDuration is set, and it is measured whether or not
            // the query succeeded.
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("chercheEncodeJobs: duration of SQL: " + duration.ToString() + "ms");
            }
            return l;
        }


        /// <summary>
        /// Opens a journal entry for the item identified by numID and type on machine IDMachine:
        /// lockDate is now, done is 0, and unlockDate is left unset. Returns the identity of the
        /// new row, or 0 if anything fails. Passing a nonzero result as compteurJournalModif to
        /// finChangementPourMediaItemCE makes that method update this row instead of inserting a
        /// new one.
        /// </summary>
        public int signaleChangementPourMediaItemCE(int IDMachine, int numID, int type, string user)
        {
            int lastinsertedid = 0;
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";

                    // The integer values are embedded as quoted literals. Only user is sent as a
                    // parameter.
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                    myQuery += "'" + IDMachine.ToString() + "',";
                    myQuery += "'" + type.ToString() + "',";
                    myQuery += "'" + numID.ToString() + "',";
                    // Local time in the yyyy-MM-dd HH:mm:ss pattern, the same pattern the query
                    // methods below use when they compare against these date columns.
                    string dts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "'" + dts + "',";
                    // done 0 marks the entry as still open. verifieChangementPourMediaItemCE
                    // reports such rows from other machines by their user.
                    myQuery += "'0',";
                    // The single ? placeholder is bound to the one parameter added below.
                    myQuery += "?);";
                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    // A null user is stored as an empty string, so the column never receives a
                    // null from this method.
                    if (user == null) dbComm.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                    else dbComm.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();

                    // @@Identity returns the last identity value generated on this connection. It
                    // therefore runs on the same command and open connection, right after the
                    // insert and before the finally block closes the connection.
                    string sql = "Select @@Identity";
                    dbComm.CommandText = sql;
                    lastinsertedid = Convert.ToInt32(dbComm.ExecuteScalar());
                    dbComm.Dispose();


                }
            }
            catch (Exception e1)
            {
                // lastinsertedid is still 0 when the insert or the identity read fails, so the
                // caller receives 0.
                TELREVEX.AjouteDebug(fromWho + " signaleChangementPourMediaItem error: " + e1.Message);
                // The call arguments are logged only when user is not null.
                if (user != null)
                {
                    TELREVEX.AjouteDebug("IDMachine=" + IDMachine.ToString() + " numID=" + numID.ToString() + " type=" + type.ToString() + " user=" + user);
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }
            return lastinsertedid;
        }



        /// <summary>
        /// Deletes every JournalModif row for this numID and type, from any machine and whether
        /// done or not. Errors are logged and swallowed, so the caller cannot tell whether any rows
        /// were removed.
        /// </summary>
        public void cleanJournalModifCE(int numID, int type)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";

                    myQuery = "DELETE FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();
                    dbComm.Dispose();
                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug("cleanJournalModif error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("cleanJournalModif: duration of SQL: " + duration.ToString() + "ms");
            }
        }



        /// <summary>
        /// Closes a journal entry with unlockDate set to now and the given done value. When
        /// compteurJournalModif is 0 (for example, because signaleChangementPourMediaItemCE
        /// returned 0), it inserts a complete row whose lockDate and unlockDate are both now.
        /// Otherwise it updates the row whose compteur equals compteurJournalModif.
        /// </summary>
        public void finChangementPourMediaItemCE(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            // Declared outside the try so the catch can log the exact statement that failed.
            string myQuery = "";
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // One timestamp is taken, so in the insert branch lockDate and unlockDate are
                    // identical.
                    string dts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery += "'" + IDMachine.ToString() + "',";
                        myQuery += "'" + type.ToString() + "',";
                        myQuery += "'" + numID.ToString() + "',";
                        myQuery += "'" + dts + "',";
                        myQuery += "'" + dts + "',";
                        myQuery += "'" + done.ToString() + "');";
                    }
                    else
                    {
                        // Only unlockDate and done change; the IDMachine, numID and type arguments
                        // are not used in this branch.
                        myQuery = "UPDATE JournalModif SET";
                        myQuery += " JournalModif.[unlockDate]='" + dts + "',JournalModif.[done]='" + done.ToString() + "'";
                        myQuery += " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                    }

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();
                    dbComm.Dispose();


                }
            }
            catch (Exception e1)
            {
                // Logging the query text along with the message shows which branch and which
                // values were involved.
                TELREVEX.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);
                TELREVEX.AjouteDebug("finChangementPourMediaItem error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }
        }


        /// <summary>
        /// Checks whether another machine has the item open, or has finished a change on it after
        /// dt. Rows match when IDMachine differs, type and numID match, and either done is 0 or
        /// done is 1 with unlockDate later than dt. Only the first returned row is read, and no
        /// ORDER BY is given. Returns "" when no row matches, "changed" when that row has done 1,
        /// and otherwise the row's user. A done 0 row whose user is empty therefore also returns
        /// "".
        /// </summary>
        public string verifieChangementPourMediaItemCE(int IDMachine, int numID, int type, DateTime dt)
        {
            string s = "";
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    // The parenthesised OR groups the two done conditions, so the machine, type
                    // and numID filters apply to both.
                    myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery += "((JournalModif.[type])=" + type.ToString() + ") AND ";
                    myQuery += "((JournalModif.[numID])=" + numID.ToString() + ") AND ";
                    myQuery += "((((JournalModif.[done])=0)) OR ";
                    // dt is formatted in the same pattern used when this class writes the date
                    // columns.
                    string dts = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "(((JournalModif.[unlockDate])>'" + dts + "') AND ((JournalModif.[done])=1) )));";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;

                    SqlCeDataReader dbread1 = dbComm.ExecuteReader();
                    if (dbread1.Read())
                    {
                        s = dbread1["user"].ToString();
                        string d1 = dbread1["done"].ToString();
                        // Any done value other than 1, including one that myIntParse turns into
                        // something else, leaves s holding the user.
                        int d = myIntParse(d1);
                        if (d == 1) s = "changed";
                    }
                    dbread1.Close();
                    dbread1.Dispose();
                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug(fromWho + " verifieChangementPourMediaItemCE error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }
            return s;
        }


        /// <summary>
        /// Returns true as soon as one JournalModif row exists from another machine, with type
        /// other than 1, and unlockDate later than dt. Its filter matches chercheChangementsCE, so
        /// it serves as a cheap existence test before fetching the full list. No duration is
        /// traced, and failures return false.
        /// </summary>
        public bool chercheChangementsBoolCE(int IDMachine, DateTime dt)
        {
            bool b = false;
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    // Rows with type 1 are excluded in both this query and chercheChangementsCE.
                    myQuery += "((JournalModif.[type])<>1) AND ";
                    string dts = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // Open entries from signaleChangementPourMediaItemCE have no unlockDate. A
                    // NULL does not satisfy the > comparison, so those entries never match here.
                    myQuery += "((JournalModif.[unlockDate])>'" + dts + "'));";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;

                    SqlCeDataReader dbread1 = dbComm.ExecuteReader();
                    // Only the existence of a row matters; its values are not read.
                    if (dbread1.Read())
                    {
                        b = true;
                    }
                    dbread1.Close();
                    dbread1.Dispose();
                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug(fromWho + " chercheChangementsBoolCE error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return b;
        }



        /// <summary>
        /// Lists the distinct (type, numID, IDMachine) triples from other machines' entries whose
        /// unlockDate is later than dt, excluding type 1. Returns null when nothing matches or when
        /// the query fails. Because IDMachine is part of DISTINCT, one item changed by two machines
        /// yields two entries.
        /// </summary>
        public System.Collections.Generic.List<changementsBase> chercheChangementsCE(int IDMachine, DateTime dt)
        {
            System.Collections.Generic.List<changementsBase> l = null;
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";
                    myQuery += "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery += "((JournalModif.[type])<>1) AND ";
                    string dts = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "((JournalModif.[unlockDate])>'" + dts + "'));";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;

                    SqlCeDataReader dbread1 = dbComm.ExecuteReader();
                    while (dbread1.Read())
                    {
                        if (l == null)
                        {
                            l = new System.Collections.Generic.List<changementsBase>();
                        }
                        changementsBase one = new changementsBase();
                        // Values are read as text and converted with myIntParse rather than by
                        // typed getters.
                        string type = dbread1["type"].ToString();
                        string id = dbread1["numID"].ToString();
                        string IDmachine = dbread1["IDMachine"].ToString();
                        one.type = myIntParse(type);
                        one.id = myIntParse(id);
                        one.IDMachine = myIntParse(IDmachine);
                        l.Add(one);

                    }
                    dbread1.Close();
                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug(fromWho + " chercheChangementsCE error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }
            return l;
        }


        /// <summary>
        /// Looks up a Serveurs row by company and key. On a match it stamps Last Connexion, stores
        /// myDatas in URL, and returns the row's compteur. It returns 0 when nothing matches. dts
        /// receives the timestamp written, problem receives the row's Problem value, and message
        /// accumulates a text trace for the caller. There are two passes: the first compares
        /// company with Company + "_" + url, and the second compares company with Company directly.
        /// Both passes query rows whose Name equals company.
        /// </summary>
        public int findServeurCE(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            int ret = 0;
            // Cleared up front so the caller sees "" unless the update branch below runs.
            dts = "";
            SqlCeConnection myConnection = null;
            try
            {

                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    string sKey = "";
                    string myCompany = "";
                    string prob = "";
                    bool doit = false;
                    myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=?);";
                    // The first pass runs only when url is not the empty string.
                    if (url != "")
                    {
                        SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                        dbComm.Connection = myConnection;
                        dbComm.Parameters.AddWithValue("@Name", company == null ? "" : company);
                        SqlCeDataReader dbread1 = dbComm.ExecuteReader ();
                        while (dbread1.Read())
                        {
                            myCompany = dbread1["Company"].ToString();
                            // Example: Company "abc" with url "u1" gives "abc_u1", which must
                            // equal the company argument exactly for this row to be considered.
                            myCompany = myCompany + "_" + url;
                            string compte = dbread1["compteur"].ToString();
                            if (company == myCompany) // trouvé
                            {
                                sKey = dbread1["key1"].ToString();
                                message = message + "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                // Keys are compared with string ==, so the match is exact and
                                // case-sensitive.
                                if (sKey == key) // trouvé
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true; // on l'a trouvé
                                    ret = 0;
                                    try
                                    {
                                        // If compteur cannot be parsed, ret stays 0. The match
                                        // then counts as found (doit is true), but the update
                                        // below is skipped and 0 is returned.
                                        ret = myIntParse(compte);
                                    }
                                    catch
                                    {

                                    }
                                    prob = dbread1["Problem"].ToString();
                                    try
                                    {
                                        // int.Parse throws on an empty or non-numeric Problem
                                        // value; the empty catch then leaves problem at the
                                        // caller's value.
                                        problem = int.Parse(prob);
                                    }
                                    catch
                                    {

                                    }
                                    // The first row matching both company and key wins.
                                    break;
                                }
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                }
                            }
                        }
                        dbread1.Close();
                        dbread1.Dispose();
                    }
                    // The second pass runs when the first was skipped because url was empty, or
                    // when it found no key match.
                    if (!doit)
                    {
                        myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=?);";
                        SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                        dbComm.Connection = myConnection;
                        dbComm.Parameters.AddWithValue("@Name", company == null ? "" : company);
                        SqlCeDataReader dbread1 = dbComm.ExecuteReader ();
                        while (dbread1.Read())
                        {
                            myCompany = dbread1["Company"].ToString();
                            string compte = dbread1["compteur"].ToString();
                            if (company == myCompany) // trouvé
                            {
                                sKey = dbread1["key1"].ToString();
                                if (sKey == key) // trouvé
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true; // on l'a trouvé
                                    ret = 0;
                                    try
                                    {
                                        ret = myIntParse(compte);
                                    }
                                    catch
                                    {

                                    }
                                    prob = dbread1["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(prob);
                                    }
                                    catch
                                    {

                                    }
                                    break;
                                }
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                    message = message + "sKey=" + sKey + " key=" + key + "\r\n";
                                }

                            }
                        }
                        dbread1.Close();
                        dbread1.Dispose();
                    }
                    // The update runs only when a match produced a nonzero compteur.
                    if (ret != 0) // update lastconnexion
                    {
                        message = message + "ID=" + ret.ToString() + "\r\n";
                        DateTime dt = DateTime.Now;
                        // The date uses French day/month/year order, but ToShortTimeString follows
                        // the current culture. The resulting string is both returned in dts and
                        // stored, and findServeur1CE later compares the two by exact text.
                        CultureInfo cultureinfo = new CultureInfo("fr-FR");
                        dts = dt.ToString("dd/MM/yyyy", cultureinfo) + " " + dt.ToShortTimeString();

                        // URL receives myDatas, not the url argument, through the single
                        // positional parameter.
                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + ret.ToString() + ");";

                        SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                        dbComm.Connection = myConnection;
                        if (myDatas == null || myDatas == "")
                        {
                            dbComm.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // The declared parameter size is (length + 1) × 2; for example, 10
                            // characters give 22.
                            int l = myDatas.Length;
                            l++;
                            dbComm.Parameters.Add("@URL", SqlDbType.NVarChar, l * 2).Value = myDatas;
                        }
                        dbComm.ExecuteNonQuery();
                        dbComm.Dispose();



                    }
                    else
                    {
                        message = message + "ID=0!!!\r\n";
                    }
                    // ret is assigned only inside the matching branches, so it is already 0
                    // whenever doit is false; this step only adds the trace line.
                    if (!doit)
                    {
                        message = message + "doit=false!!!\r\n";
                        ret = 0;
                    }
                }
                else
                {
                    message = message + "myConnection is null \r\n";
                }
            }
            catch (Exception e1)
            {
                // ret is returned unchanged, so an exception during the update can still return a
                // nonzero compteur.
                error = "findAndroid " + e1.Message;
                message = message + " exception: " + e1.Message;
            }
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open) myConnection.Close();
            }
            return ret;
        }


        /// <summary>
        /// Loads the Serveurs row whose compteur is ID. Returns true only if its Last Connexion
        /// text equals dts exactly, as produced by findServeurCE. dtsBase receives the stored value
        /// and name receives Company whenever the row exists; a missing row sets error and returns
        /// false.
        /// </summary>
        public bool findServeur1CE(int ID, string dts, ref string dtsBase, ref string name)
        {
            bool doit = false;
            dtsBase = "";
            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    SqlCeDataReader dbread1 = dbComm.ExecuteReader ();
                    if (dbread1.Read())
                    {
                        dtsBase = dbread1["Last Connexion"].ToString();
                        // The comparison is textual, so any difference in date or time formatting
                        // makes it fail.
                        if (dtsBase == dts)
                            doit = true;
                        name = dbread1["Company"].ToString();
                    }
                    else
                    {
                        error = "findServeur1CE error cannot find id=" + ID.ToString();
                    }
                    dbread1.Close();
                    dbread1.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = "findServeur1CE " + e1.Message;
            }
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open) myConnection.Close();
            }
            return doit;
        }


        /// <summary>
        /// Registers a server name with a key. It scans every Serveurs row for a Company equal to
        /// serveurName; if one is found, it replaces key1 and resets Problem to '0', otherwise it
        /// inserts a new row with Company and key1. Returns the compteur of the updated or inserted
        /// row, or 0 after any exception.
        /// </summary>
        public int findServeur2CE(string serveurName, string key)
        {
            int ret = 0;
            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    myQuery = "SELECT * FROM Serveurs;";
                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;

                    string c = "";
                    bool doit = false;
                    SqlCeDataReader dbread1 = dbComm.ExecuteReader ();
                    while (dbread1.Read())
                    {
                        c = dbread1["Company"].ToString();
                        string ce = dbread1["compteur"].ToString();
                        // ret is reset for every row, so after a loop without a match it holds the
                        // last row's compteur. The insert branch then overwrites it with the new
                        // identity.
                        ret = 0;
                        try
                        {
                            ret = myIntParse(ce);
                        }
                        catch
                        {

                        }
                        // The first matching row wins, and the comparison is exact and
                        // case-sensitive.
                        if (serveurName == c)
                        {
                            doit = true;
                            break;
                        }
                    }
                    // The reader is closed before the next command runs on the same connection.
                    dbread1.Close();
                    dbread1.Dispose();

                    if (doit) // update key
                    {
                        myQuery = "UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0'";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + ret.ToString() + ");";
                        dbComm = new SqlCeCommand(myQuery);
                        if (key == null || key == "")
                        {
                            dbComm.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int l = key.Length;
                            l++;
                            dbComm.Parameters.Add("@key1", SqlDbType.NVarChar, l * 2).Value = key;
                        }
                        dbComm.Connection = myConnection;
                        dbComm.ExecuteNonQuery();
                        dbComm.Dispose();
                    }
                    else //insert
                    {
                        myQuery = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                        // The two ? placeholders are bound in the order the parameters are added:
                        // Company first, then key1.
                        myQuery += "?,";
                        myQuery += "?);";
                        dbComm = new SqlCeCommand(myQuery);
                        if (serveurName == null || serveurName == "")
                        {
                            dbComm.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int l = serveurName.Length;
                            l++;
                            dbComm.Parameters.Add("@Company", SqlDbType.NVarChar, l * 2).Value = serveurName;
                        }
                        if (key == null || key == "")
                        {
                            dbComm.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int l = key.Length;
                            l++;
                            dbComm.Parameters.Add("@key1", SqlDbType.NVarChar, l * 2).Value = key;
                        }
                        dbComm.Connection = myConnection;
                        dbComm.ExecuteNonQuery();
                        // Reading @@Identity on the same open connection returns the compteur
                        // generated by this insert.
                        dbComm.CommandText = "Select @@Identity";
                        ret = Convert.ToInt32(dbComm.ExecuteScalar());
                        dbComm.Dispose();
                    }

                }
            }
            catch (Exception e1)
            {
                error = "findServeur2CE " + e1.Message;
                // ret is forced to 0 on any exception, even if the update or insert had already
                // run.
                ret = 0;
            }
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open) myConnection.Close();
            }
            return ret;
        }


        /// <summary>
        /// Empties both the Journal and JournalModif tables with two separate statements. If the
        /// second delete fails, the first has already taken effect; the error is only logged.
        /// </summary>
        public void resetJournalModifCE()
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";

                    myQuery = "DELETE FROM Journal;";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();
                    dbComm.Dispose();


                    myQuery = "DELETE FROM JournalModif;";

                    dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();
                    dbComm.Dispose();


                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug("resetJournalModif error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("resetJournalModif: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every row in Jobs. Errors are logged and swallowed, and the duration is traced
        /// when traceDuration is set.
        /// </summary>
        public void clearJobsCE()
        {
            SqlCeConnection myConnection = null;
            int startTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";

                    myQuery = "DELETE FROM Jobs;";

                    SqlCeCommand dbComm = new SqlCeCommand(myQuery);
                    dbComm.Connection = myConnection;
                    dbComm.ExecuteNonQuery();
                    dbComm.Dispose();

                }
            }
            catch (Exception e1)
            {
                TELREVEX.AjouteDebug("clearJobs error: " + e1.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                TELREVEX.AjouteDebug("clearJobs: duration of SQL: " + duration.ToString() + "ms");
            }
        }
    }
}
