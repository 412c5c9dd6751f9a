/*
 * Runs maintenance SQL against the application's SQL Server database: change-log queries on
 * JournalModif, lookup and registration of rows in Serveurs, bulk deletes that empty or trim
 * tables, and schema helpers. Most methods open their own SqlConnection, run one or more commands
 * in sequence and close it in a finally block. The JournalModif queries use the read connection
 * string and the others use the main one. Most of them catch every exception and either log it
 * through AjouteDebugSQL or store it in the error field, then return a default such as "", false,
 * null or 0. The three schema helpers instead take an already open connection from the caller and
 * let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns "" when no JournalModif row matches or when the query fails. If a row matches,
        /// it returns the user column of the first row read, or "changed" when that row's done
        /// value parses to 1. A match is a row from a machine other than IDMachine, with the same
        /// type and numID, that is either still pending (done = 0) or was finished with an
        /// unlockDate later than dt. Example: a pending row with user "bob" returns "bob", and a
        /// finished row unlocked after dt returns "changed". The query has no ORDER BY, so when
        /// several rows match, the server decides which one is read.
        /// </summary>
        public string verifieChangementPourMediaItemSQL(int IDMachine, int numID, int type, DateTime dt)
        {
            // Starting from "" means the caller cannot tell "no row" apart from "error".
            string res = "";
            SqlConnection myConnection = null;
            try
            {
                // Uses the read connection string, like the other JournalModif queries in this
                // class.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The machine, type and numID filters apply to both branches: done = 0, or
                    // done = 1 with unlockDate after dt.
                    SqlCommand myCom = new SqlCommand("SELECT " +
                        "JournalModif.[user]," +
                        "JournalModif.[done] " +
                        "FROM " +
                        "JournalModif " +
                        "WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])=" + type.ToString() + ") AND " +
                        "((JournalModif.[numID])=" + numID.ToString() + ") AND " +
                        "((((JournalModif.[done])=0)) OR " +
                        "(((JournalModif.[unlockDate])>@maDate) AND ((JournalModif.[done])=1) )));");
                    myCom.Connection = myConnection;
                    // Only the date is bound as a typed parameter. IDMachine, type and numID are
                    // formatted into the command text with ToString.
                    myCom.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                    SqlDataReader myReader = myCom.ExecuteReader();
                    // Reads at most one row. Any further matches are left unread when the reader
                    // is closed.
                    if (myReader.Read())
                    {
                        res = myReader["user"].ToString();
                        string done = myReader["done"].ToString();
                        // done is read as text and converted with myIntParse. Only the result 1
                        // switches the return value to "changed"; any other value keeps the user
                        // name.
                        int val = myIntParse(done);
                        if (val == 1)
                        {
                            res = "changed";
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The logged label is "verifieChangementPourMediaItemCE", so that is the text to
                // look for in the debug log.
                AjouteDebugSQL(fromWho + " verifieChangementPourMediaItemCE error: " + ex.Message);
            }
            finally
            {
                // Runs even when Open or the query threw. The State check means Close is only
                // called on a connection that actually opened, and Dispose is always called.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns true as soon as one JournalModif row exists that comes from another machine, has
        /// a type other than 1 and has an unlockDate later than dt. Unlike
        /// verifieChangementPourMediaItemSQL, the done column is not tested. The method returns
        /// false both when nothing matches and when the query fails.
        /// </summary>
        public bool chercheChangementsBoolSQL(int IDMachine, DateTime dt)
        {
            bool res = false;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // DISTINCT and the selected columns have no effect on the result here. Only
                    // the existence of a first row is checked.
                    SqlCommand myCom = new SqlCommand("SELECT DISTINCT " +
                        "JournalModif.[type]," +
                        "JournalModif.[numID] " +
                        "FROM " +
                        "JournalModif " +
                        "WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])<>1) AND " +
                        "(JournalModif.[unlockDate])>@maDate);");
                    myCom.Connection = myConnection;
                    myCom.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                    SqlDataReader myReader = myCom.ExecuteReader();
                    if (myReader.Read())
                    {
                        res = true;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL(fromWho + " chercheChangementsBoolSQL error: " + ex.Message);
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
            return res;
        }


        /// <summary>
        /// Uses the same filter as chercheChangementsBoolSQL, but returns every distinct (type,
        /// numID, IDMachine) combination as changementsBase objects. It returns null, not an empty
        /// list, when nothing matches or when the query fails, so callers must check for null
        /// before iterating.
        /// </summary>
        public List<changementsBase> chercheChangementsSQL(int IDMachine, DateTime dt)
        {
            List<changementsBase> lst = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCom = new SqlCommand("SELECT DISTINCT " +
                        "JournalModif.[type]," +
                        "JournalModif.[numID]," +
                        "JournalModif.[IDMachine] " +
                        "FROM " +
                        "JournalModif " +
                        "WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])<>1) AND " +
                        "(JournalModif.[unlockDate])>@maDate);");
                    myCom.Connection = myConnection;
                    myCom.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                    SqlDataReader myReader = myCom.ExecuteReader();
                    while (myReader.Read())
                    {
                        // The list is created on the first row only, which is what makes null mean
                        // "no changes found".
                        if (lst == null)
                        {
                            lst = new List<changementsBase>();
                        }
                        changementsBase ch = new changementsBase();
                        string strType = myReader["type"].ToString();
                        string strNumID = myReader["numID"].ToString();
                        string strIDMachine = myReader["IDMachine"].ToString();
                        // Example: a row with type "3", numID "42" and IDMachine "7" gives ch.type
                        // = 3, ch.id = 42 and ch.IDMachine = 7.
                        ch.type = myIntParse(strType);
                        ch.id = myIntParse(strNumID);
                        ch.IDMachine = myIntParse(strIDMachine);
                        lst.Add(ch);
                    }
                    myReader.Close();
                }
            }
            catch (Exception ex)
            {
                // The logged label is "chercheChangementsCE", not the method name.
                AjouteDebugSQL(fromWho + " chercheChangementsCE error: " + ex.Message);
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
            return lst;
        }

        /// <summary>
        /// Looks for a Serveurs row matching company and key. On a match it returns that row's
        /// compteur value, sets problem from the Problem column, and writes the current time into
        /// Last Connexion and myDatas into URL. It returns 0 when no row matches both name and key.
        /// message is appended to, never cleared, so the caller's earlier text is kept ahead of the
        /// trace added here. problem keeps its incoming value unless a match with a parsable
        /// Problem is found.
        /// </summary>
        public int findServeurSQL(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            int retVal = 0;
            // dts is cleared here and not assigned again anywhere in this method.
            dts = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sKey = "";
                    string sCompany = "";
                    string strProblem = "";
                    bool doit = false;
                    // Both passes run this same query bound to company. A row is therefore
                    // considered only when its Name column equals company, and it counts as a
                    // match only when its Company column also satisfies the comparison of that
                    // pass.
                    string sql = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=@Name);";
                    SqlCommand myCom;
                    SqlDataReader myReader;

                    // The first pass runs only for a non-empty url. It compares company with
                    // Company + "_" + url. Example: Company "acme" and url "tv1" give "acme_tv1",
                    // which matches only when company is exactly "acme_tv1".
                    if (url != "")
                    {
                        myCom = new SqlCommand(sql);
                        myCom.Connection = myConnection;
                        // A null company is bound as "". In the C# comparison below, a null
                        // company never equals the text read from the row.
                        myCom.Parameters.AddWithValue("@Name", company ?? "");
                        myReader = myCom.ExecuteReader();
                        while (myReader.Read() == true)
                        {
                            sCompany = myReader["Company"].ToString();
                            sCompany = sCompany + "_" + url;
                            string s3 = myReader["compteur"].ToString();
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                message = message + "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                // The key comparison is an exact, case-sensitive string comparison
                                // done in C#.
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    retVal = 0;
                                    try
                                    {
                                        // If compteur cannot be converted, the empty catch leaves
                                        // retVal at 0. The row still counts as matched (doit is
                                        // already true), but no UPDATE is run.
                                        retVal = myIntParse(s3);
                                    }
                                    catch { }

                                    strProblem = myReader["Problem"].ToString();
                                    try
                                    {
                                        // Both the success path and the catch break out of the
                                        // loop, so the first row matching name and key ends the
                                        // scan. A Problem value that int.Parse rejects leaves
                                        // problem unchanged.
                                        problem = int.Parse(strProblem);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                }
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                    // The second pass runs when url is empty or when the first pass found no
                    // match. It compares Company with company directly, without the url suffix.
                    if (doit == false)
                    {
                        myCom = new SqlCommand(sql);
                        myCom.Connection = myConnection;
                        myCom.Parameters.AddWithValue("@Name", company ?? "");
                        myReader = myCom.ExecuteReader();

                        while (myReader.Read() == true)
                        {
                            sCompany = myReader["Company"].ToString();
                            string idxx = myReader["compteur"].ToString();
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    retVal = 0;
                                    try
                                    {
                                        retVal = myIntParse(idxx);
                                    }
                                    catch { }
                                    strProblem = myReader["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(strProblem);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }

                                }
                                else
                                {
                                    // Here the trace also records both keys, which the first pass
                                    // writes only when the company is found.
                                    message = message + "not the same key!\r\n";
                                    message = message + "sKey=" + sKey + " key=" + key + "\r\n";
                                }
                            }

                        }
                        myReader.Close();
                        myReader.Dispose();
                    }

                    // The UPDATE is issued only for a nonzero id. A matched row whose compteur is
                    // 0 or cannot be converted therefore returns 0 without touching the table.
                    if (retVal != 0)
                    {
                        message = message + "ID=" + retVal.ToString() + "\r\n";
                        sql = "UPDATE Serveurs SET Serveurs.[Last Connexion]=@maDate,Serveurs.[URL]=@URL";
                        // The row to update is chosen by compteur, formatted into the command
                        // text.
                        sql = sql + " WHERE ((Serveurs.compteur)=" + retVal.ToString() + ");";
                        myCom = new SqlCommand(sql);
                        myCom.Connection = myConnection;
                        myCom.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        // A null or empty myDatas is stored in URL as an empty string.
                        if ((myDatas == null) || (myDatas == ""))
                        {
                            myCom.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // The declared size is (length + 1) * 2. Example: a 3-character value
                            // gives size 8. For NVarChar the size is counted in characters, so the
                            // parameter is always at least as long as the value and nothing is
                            // truncated on the client side.
                            int mySize = myDatas.Length;
                            mySize++;
                            myCom.Parameters.Add("@URL", SqlDbType.NVarChar, mySize * 2).Value = myDatas;
                        }
                        myCom.ExecuteNonQuery();
                        myCom.Dispose();
                    }
                    else
                    {
                        message = message + "ID=0!!!\r\n";
                    }
                    if (doit == false)
                    {
                        message = message + "doit=false!!!\r\n";
                        retVal = 0;
                    }
                }
                else
                {
                    message = message + "myConnection is null \r\n";

                }

            }
            catch (Exception ex)
            {
                // The error text is labelled "findAndroid". If the UPDATE is what throws, retVal
                // still holds the matched id. A nonzero return therefore does not prove that Last
                // Connexion and URL were written.
                error = "findAndroid " + ex.Message;
                message = message + " exception: " + ex.Message;
            }
            finally
            {
                // The connection is closed here but, unlike the JournalModif methods, not
                // disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the Serveurs row whose compteur equals ID. It returns true only when the text of
        /// its Last Connexion value equals dts exactly. dtsBase receives that text ("" when no row
        /// is found), and name receives the Company column. name is left untouched when the row is
        /// missing or the query fails.
        /// </summary>
        public bool findServeur1SQL(int ID, string dts, ref string dtsBase, ref string name)
        {
            bool retVal = false; ;
            dtsBase = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "SELECT * FROM Serveurs ";
                    // ID is formatted into the command text rather than bound as a parameter.
                    sql = sql + "WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                    SqlCommand myCom = new SqlCommand(sql);
                    myCom.Connection = myConnection;
                    SqlDataReader myReader = myCom.ExecuteReader();
                    if (myReader.Read())
                    {
                        // The DateTime is turned into text with ToString, which depends on the
                        // current culture, and a database null becomes "". dts must have been
                        // formatted the same way to compare equal. Example: a null Last Connexion
                        // matches only an empty dts.
                        dtsBase = myReader["Last Connexion"].ToString();
                        if (dtsBase == dts)
                        {
                            retVal = true;
                        }
                        name = myReader["Company"].ToString();
                    }
                    else
                    {
                        // A missing row is reported only through the error field. The return value
                        // stays false, the same as for a date mismatch.
                        error = "findServeur1CE error cannot find id=" + ID.ToString();
                    }

                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception ex)
            {
                error = "findServeur1CE " + ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Registers a server by name. It scans every Serveurs row for a Company equal to
        /// serveurName. If one is found, it sets key1 to key, resets Problem to '0' and returns
        /// that row's compteur. Otherwise it inserts a new row holding Company and key1 and returns
        /// 0, because the new row's id is not read back. It also returns 0 after any error.
        /// </summary>
        public int findServeur2SQL(string serveurName, string key)
        {
            int retVal = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCom = new SqlCommand("SELECT * FROM Serveurs;");
                    myCom.Connection = myConnection;
                    string sCompany = "";
                    bool doit = false;
                    SqlDataReader myReader = myCom.ExecuteReader();
                    while (myReader.Read() == true)
                    {
                        sCompany = myReader["Company"].ToString();
                        string s3 = myReader["compteur"].ToString();
                        // retVal is overwritten on every row, so after a loop that ends without a
                        // match it holds the last row's id. The insert branch resets it to 0 for
                        // that reason.
                        retVal = 0;
                        try
                        {
                            retVal = myIntParse(s3);
                        }
                        catch { }

                        // The name comparison is exact and case-sensitive in C#, regardless of the
                        // database collation. The first matching row wins.
                        if (serveurName == sCompany)
                        {
                            doit = true;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (doit == true)
                    {
                        myCom = new SqlCommand("UPDATE Serveurs" + 
                            " SET Serveurs.[key1]=@key1" +
                            ",Serveurs.[Problem]='0'" +
                            " WHERE ((Serveurs.compteur)=" + retVal.ToString() + ");");
                        // A null or empty key is stored as an empty string. Otherwise the
                        // parameter size is (length + 1) * 2 characters, as in findServeurSQL.
                        if ((key == null) || (key == ""))
                        {
                            myCom.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int mySize = key.Length;
                            mySize++;
                            myCom.Parameters.Add("@key1", SqlDbType.NVarChar, mySize * 2).Value = key;
                        }

                        myCom.Connection = myConnection;
                        myCom.ExecuteNonQuery();
                        myCom.Dispose();
                    }
                    else
                    {
                        retVal = 0;
                        // Only Company and key1 are supplied. The other columns of the new row,
                        // including compteur, take whatever the table definition provides.
                        myCom = new SqlCommand("INSERT INTO Serveurs([Company],[key1]) VALUES ("+ 
                            "@Company," +
                            "@key1);");
                        if ((serveurName == null) || (serveurName == ""))
                        {
                            myCom.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int mySize = serveurName.Length;
                            mySize++;
                            myCom.Parameters.Add("@Company", SqlDbType.NVarChar, mySize * 2).Value = serveurName;
                        }
                        if ((key == null) || (key == ""))
                        {
                            myCom.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int mySize2 = key.Length;
                            mySize2++;
                            myCom.Parameters.Add("@key1", SqlDbType.NVarChar, mySize2 * 2).Value = key;
                        }
                        myCom.Connection = myConnection;
                        myCom.ExecuteNonQuery();
                        myCom.Dispose();

                    }

                }
            }
            catch (Exception ex)
            {
                error = "findServeur2CE " + ex.Message;
                // Any failure, including a failure of the UPDATE or INSERT, makes the method
                // return 0.
                retVal = 0;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Empties Journal and then JournalModif on one connection, with no transaction. If the
        /// first DELETE fails, the second one never runs. If only the second fails, Journal stays
        /// emptied while JournalModif keeps its rows.
        /// </summary>
        public void resetJournalModifSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCom = new SqlCommand("DELETE FROM Journal;");
                    myCom.Connection = myConnection;
                    myCom.ExecuteNonQuery();
                    myCom.Dispose();

                    SqlCommand myCom2 = new SqlCommand("DELETE FROM JournalModif;");
                    myCom2.Connection = myConnection;
                    myCom2.ExecuteNonQuery();
                    myCom2.Dispose();
                }

            }
            catch (Exception ex)
            {
                AjouteDebugSQL("resetJournalModif error: " + ex.Message);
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
        /// Deletes every row of Jobs. Failures are only logged.
        /// </summary>
        public void clearJobsSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCom = new SqlCommand("DELETE FROM Jobs;");
                    myCom.Connection = myConnection;
                    myCom.ExecuteNonQuery();
                    myCom.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("clearJobs error: " + ex.Message);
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
        /// Deletes the rows for one id from RensDate, RensNum, RensString and RensMemo (by numId)
        /// and from databaseValidation (by databaseId). The statements run one after another
        /// without a transaction. A failure stops the remaining deletes but keeps the earlier ones.
        /// The log label reads "clearJobs error" even though the failure comes from this method.
        /// </summary>
        public void clearInfosIDSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCom = new SqlCommand("DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));");
                    myCom.Connection = myConnection;
                    myCom.ExecuteNonQuery();
                    myCom.Dispose();

                    SqlCommand myComM = new SqlCommand("DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));");
                    myComM.Connection = myConnection;
                    myComM.ExecuteNonQuery();
                    myComM.Dispose();

                    SqlCommand myComMe = new SqlCommand("DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));");
                    myComMe.Connection = myConnection;
                    myComMe.ExecuteNonQuery();
                    myComMe.Dispose();

                    SqlCommand myComMemo = new SqlCommand("DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));");
                    myComMemo.Connection = myConnection;
                    myComMemo.ExecuteNonQuery();
                    myComMemo.Dispose();

                    SqlCommand myComVa = new SqlCommand("DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id.ToString() + ");");
                    myComVa.Connection = myConnection;
                    myComVa.ExecuteNonQuery();
                    myComVa.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("clearJobs error: " + ex.Message);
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
        /// Asks SQL Server to list the files recorded in the backup at localDatabasePath. The path
        /// is therefore read by the server process, not by this program. It returns the logical
        /// names of the data file (Type "D") and the log file (Type "L"). It returns null after any
        /// error, and returns an object with unset names when the backup lists neither type.
        /// </summary>
        private DatabaseFileList GetDatabaseFileList(string connectionString, string localDatabasePath)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    string cmdText = @"RESTORE FILELISTONLY FROM DISK = @localDatabasePath";

                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@localDatabasePath", localDatabasePath);
                        using (SqlDataReader myRead = cmd.ExecuteReader())
                        {
                            // The object is built before the loop, so an empty result still yields
                            // a non-null DatabaseFileList.
                            DatabaseFileList databaseFile = new DatabaseFileList();

                            while (myRead.Read())
                            {
                                // When several files share a type, the last one read overwrites
                                // the earlier names. Other Type values are ignored.
                                switch (myRead["Type"].ToString())
                                {
                                    case "D":
                                        databaseFile.DataName = myRead["LogicalName"].ToString();
                                        break;
                                    case "L":
                                        databaseFile.LogName = myRead["LogicalName"].ToString();
                                        break;
                                }
                            }

                            return databaseFile;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is kept in the error field before being logged, and the method then
                // falls through to return null.
                error = ex.Message;
                AjouteDebugSQL("GetDatabaseFileList error:" + error);
            }

            return null;
        }
        /// <summary>
        /// Empties a fixed sequence of tables on one connection. Only the Companies and mainOptions
        /// rows belonging to myCompanyID are kept. The statements run in the order written, with no
        /// transaction. If one DELETE fails, for example on a constraint, every later table keeps
        /// its rows while the earlier ones stay emptied. The message is stored in error and logged.
        /// </summary>
        public void resetDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCom = new SqlCommand("DELETE FROM MediaItems;");
                    myCom.Connection = myConnection;
                    myCom.ExecuteNonQuery();
                    myCom.Dispose();

                    SqlCommand myComI = new SqlCommand("DELETE FROM RensDate;");
                    myComI.Connection = myConnection;
                    myComI.ExecuteNonQuery();
                    myComI.Dispose();

                    SqlCommand myComD = new SqlCommand("DELETE FROM RensNum;");
                    myComD.Connection = myConnection;
                    myComD.ExecuteNonQuery();
                    myComD.Dispose();

                    SqlCommand myCom3 = new SqlCommand("DELETE FROM RensString;");
                    myCom3.Connection = myConnection;
                    myCom3.ExecuteNonQuery();
                    myCom3.Dispose();

                    SqlCommand myComMem = new SqlCommand("DELETE FROM RensMemo;");
                    myComMem.Connection = myConnection;
                    myComMem.ExecuteNonQuery();
                    myComMem.Dispose();

                    SqlCommand myCom4 = new SqlCommand("DELETE FROM Schedules;");
                    myCom4.Connection = myConnection;
                    myCom4.ExecuteNonQuery();
                    myCom4.Dispose();

                    SqlCommand myCom5 = new SqlCommand("DELETE FROM ScheduleLevels;");
                    myCom5.Connection = myConnection;
                    myCom5.ExecuteNonQuery();
                    myCom5.Dispose();

                    SqlCommand myCom5g = new SqlCommand("DELETE FROM ScheduleGroups;");
                    myCom5g.Connection = myConnection;
                    myCom5g.ExecuteNonQuery();
                    myCom5g.Dispose();

                    SqlCommand myCom6 = new SqlCommand("DELETE FROM ScheduleElements;");
                    myCom6.Connection = myConnection;
                    myCom6.ExecuteNonQuery();
                    myCom6.Dispose();

                    SqlCommand myCom7 = new SqlCommand("DELETE FROM ScheduleElementItems;");
                    myCom7.Connection = myConnection;
                    myCom7.ExecuteNonQuery();
                    myCom7.Dispose();

                    // Companies is trimmed, not emptied: only the row whose companyID equals
                    // myCompanyID survives.
                    SqlCommand myCom8 = new SqlCommand("DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");");
                    myCom8.Connection = myConnection;
                    myCom8.ExecuteNonQuery();
                    myCom8.Dispose();

                    SqlCommand myCom9 = new SqlCommand("DELETE FROM users;");
                    myCom9.Connection = myConnection;
                    myCom9.ExecuteNonQuery();
                    myCom9.Dispose();

                    SqlCommand myCom10 = new SqlCommand("DELETE FROM logs;");
                    myCom10.Connection = myConnection;
                    myCom10.ExecuteNonQuery();
                    myCom10.Dispose();

                    SqlCommand myCom10ss = new SqlCommand("DELETE FROM logsStats;");
                    myCom10ss.Connection = myConnection;
                    myCom10ss.ExecuteNonQuery();
                    myCom10ss.Dispose();

                    SqlCommand myCom11 = new SqlCommand("DELETE  FROM usersLog;");
                    myCom11.Connection = myConnection;
                    myCom11.ExecuteNonQuery();
                    myCom11.Dispose();

                    SqlCommand myCom13 = new SqlCommand("DELETE FROM usersOptions;");
                    myCom13.Connection = myConnection;
                    myCom13.ExecuteNonQuery();
                    myCom13.Dispose();

                    // mainOptions is likewise kept for the current company only, matched on
                    // company_ID.
                    SqlCommand myCom14 = new SqlCommand("DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");");
                    myCom14.Connection = myConnection;
                    myCom14.ExecuteNonQuery();
                    myCom14.Dispose();

                    // Journal and JournalModif are cleared here with the same two statements that
                    // resetJournalModifSQL uses.
                    SqlCommand myComJ = new SqlCommand("DELETE FROM Journal;");
                    myComJ.Connection = myConnection;
                    myComJ.ExecuteNonQuery();
                    myComJ.Dispose();

                    SqlCommand myComJ2 = new SqlCommand("DELETE FROM JournalModif;");
                    myComJ2.Connection = myConnection;
                    myComJ2.ExecuteNonQuery();
                    myComJ2.Dispose();

                    // Jobs is emptied here as in clearJobsSQL.
                    SqlCommand myComJobs = new SqlCommand("DELETE FROM Jobs;");
                    myComJobs.Connection = myConnection;
                    myComJobs.ExecuteNonQuery();
                    myComJobs.Dispose();

                    SqlCommand myCom15 = new SqlCommand("DELETE FROM masterDBKeywords;");
                    myCom15.Connection = myConnection;
                    myCom15.ExecuteNonQuery();
                    myCom15.Dispose();

                    SqlCommand mcom = new SqlCommand("DELETE FROM Computers;");
                    mcom.Connection = myConnection;
                    mcom.ExecuteNonQuery();
                    mcom.Dispose();

                    SqlCommand mcom1 = new SqlCommand("DELETE FROM ComputersStates;");
                    mcom1.Connection = myConnection;
                    mcom1.ExecuteNonQuery();
                    mcom1.Dispose();

                    SqlCommand mcom2 = new SqlCommand("DELETE FROM ComputersProblems;");
                    mcom2.Connection = myConnection;
                    mcom2.ExecuteNonQuery();
                    mcom2.Dispose();

                    SqlCommand mcom3 = new SqlCommand("DELETE FROM databaseValidation;");
                    mcom3.Connection = myConnection;
                    mcom3.ExecuteNonQuery();
                    mcom3.Dispose();

                    SqlCommand mcom4 = new SqlCommand("DELETE FROM MediasDatabases;");
                    mcom4.Connection = myConnection;
                    mcom4.ExecuteNonQuery();
                    mcom4.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("resetDatabaseCE: error:" + error);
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

        /*
         ****************************************************************************
         * function:  DoesTableExist
         */
        public bool DoesTableExistSQL(ref SqlConnection myConnection, string tblName)
        {
            // Uses the caller's connection, which must already be open for GetSchema. The
            // connection is passed by ref but never reassigned. Exceptions are not caught here.
            bool retVal = false;

            // The restriction slots are catalog, schema and table name. Null means "any", so a
            // table with this name in any schema of the current catalog counts as existing.
            string[] myRes = { null, null, tblName };
            DataTable dtTemp = myConnection.GetSchema("Tables", myRes);

            if (dtTemp.Rows.Count == 0)
            {
                retVal = false;
            }
            else
            {
                retVal = true;
            }
            dtTemp.Dispose();
            return retVal;
        }

        /*
         ****************************************************************************
         * function:  DoesFieldExist
         */
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, string tblName, string fldName)
        {
            // The caller's connection is used, and exceptions from the query, such as those for a
            // missing table, are not caught here.
            bool retVal = false;
            DataTable dt = new DataTable();
            // Only the result's column list matters. Fill still adds the table's columns when the
            // table has no rows, so an empty table is handled too. tblName is inserted into the
            // command text as given.
            SqlDataAdapter adapter = new SqlDataAdapter("Select TOP 1 * from " + tblName, myConnection);
            adapter.Fill(dt);
            if (dt.Columns.IndexOf(fldName) == -1)
            {
                retVal = false;
            }
            else
            {
                retVal = true;
            }
            dt.Dispose();
            return retVal;
        }

        /*
         ****************************************************************************
         * function:  createTable
         */
        public void createTableSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            // Creates the table only when DoesTableExistSQL does not find it, so repeated calls
            // are harmless. The new table has a single integer identity column named indexName,
            // starting at 1 and increasing by 1, which is its primary key. Any other columns must
            // be added separately, and the connection must already be open.
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                SqlCommand myCommand = new SqlCommand("CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);");
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
    }
}
