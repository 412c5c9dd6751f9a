/*
 * Reads and writes a SQL Server database through System.Data.SqlClient: encode jobs, a
 * modification journal used to lock and unlock media items across machines, server registrations,
 * per-item info tables and IPTV channels. Most methods open their own SqlConnection, from
 * myConnectionStringRead for lookups and myConnectionString for changes and the server methods,
 * run one or a few commands, and close it in finally. Exceptions are caught there and reported
 * through TVT.AjouteDebug, the error field or a message string, and the method returns whatever
 * its result held at that point. The journal methods work as a sequence:
 * signaleChangementPourMediaItemSQL writes an open lock row and returns its counter,
 * finChangementPourMediaItemSQL closes that row, and other machines poll
 * chercheChangementsBoolSQL, chercheChangementsSQL and verifieChangementPourMediaItemSQL for rows
 * that are not their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //-----------------------------------
        public List<encodeJob> chercheEncodeJobsSQL()
        {
            // Stays null until the first row is read, so an empty table or a failure before any
            // row gives null rather than an empty list; a failure mid-read returns the rows
            // gathered so far.
            List<encodeJob> encodeJobsList = null;
            SqlConnection myConnection = null;

            // Masking with int.MaxValue clears the sign bit, so the start tick is in
            // 0..int.MaxValue even after TickCount has wrapped negative.
            int ticks0 = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Uses SELECT *, so the column positions read below follow the table's own
                    // column order.
                    string myQuery = "SELECT * FROM jobs;";
                    SqlCommand myCommand = new SqlCommand(myQuery) { Connection = myConnection };
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (encodeJobsList == null)
                        {
                            encodeJobsList = new List<encodeJob>();
                        }
                        // Positions: 0 _compteur, 1 _typeJob, 2 _doneJob, 3 _errorJob, 4 _numID, 5
                        // creationDate, 6 effectiveDate, 7-14 s1..s8, 15-22 v1..v8, 23 _user. A
                        // NULL column leaves that field at encodeJob's initial value; a column of
                        // another type makes the Get call throw, which ends the loop and goes to
                        // the catch.
                        encodeJob my = new encodeJob();
                        if (!myReader.IsDBNull(0)) { my._compteur = myReader.GetInt32(0); }
                        if (!myReader.IsDBNull(1)) { my._typeJob = myReader.GetInt32(1); }
                        if (!myReader.IsDBNull(2)) { my._doneJob = myReader.GetInt32(2); }
                        if (!myReader.IsDBNull(3)) { my._errorJob = myReader.GetString(3); }
                        if (!myReader.IsDBNull(4)) { my._numID = myReader.GetInt32(4); }
                        if (!myReader.IsDBNull(5)) { my.creationDate = myReader.GetDateTime(5); }
                        if (!myReader.IsDBNull(6)) { my.effectiveDate = myReader.GetDateTime(6); }
                        if (!myReader.IsDBNull(7)) { my.s1 = myReader.GetString(7); }
                        if (!myReader.IsDBNull(8)) { my.s2 = myReader.GetString(8); }
                        if (!myReader.IsDBNull(9)) { my.s3 = myReader.GetString(9); }
                        if (!myReader.IsDBNull(10)) { my.s4 = myReader.GetString(10); }
                        if (!myReader.IsDBNull(11)) { my.s5 = myReader.GetString(11); }
                        if (!myReader.IsDBNull(12)) { my.s6 = myReader.GetString(12); }
                        if (!myReader.IsDBNull(13)) { my.s7 = myReader.GetString(13); }
                        if (!myReader.IsDBNull(14)) { my.s8 = myReader.GetString(14); }
                        if (!myReader.IsDBNull(15)) { my.v1 = myReader.GetInt32(15); }
                        if (!myReader.IsDBNull(16)) { my.v2 = myReader.GetInt32(16); }
                        if (!myReader.IsDBNull(17)) { my.v3 = myReader.GetInt32(17); }
                        if (!myReader.IsDBNull(18)) { my.v4 = myReader.GetInt32(18); }
                        if (!myReader.IsDBNull(19)) { my.v5 = myReader.GetInt32(19); }
                        if (!myReader.IsDBNull(20)) { my.v6 = myReader.GetInt32(20); }
                        if (!myReader.IsDBNull(21)) { my.v7 = myReader.GetInt32(21); }
                        if (!myReader.IsDBNull(22)) { my.v8 = myReader.GetInt32(22); }
                        if (!myReader.IsDBNull(23)) { my._user = myReader.GetString(23); }
                        // Each row becomes one new encodeJob; nothing is merged or filtered.
                        encodeJobsList.Add(my);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller still gets the list as it stands, null or
                // partial.
                TVT.AjouteDebug("chercheEncodeJobs error: " + ex.Message);
            }
            finally
            {
                // Close is called only when Open succeeded; Dispose runs either way.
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                // Masking the difference keeps it positive across a wrap: ticks0 = 2147483640 and
                // ticks1 = 5 give -2147483635, which masks to 13 ms, the 7 ticks up to
                // int.MaxValue plus 1 to zero plus 5.
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + durationReal + "ms");
            }

            // Null means no jobs or an early failure; callers need to check for it.
            return encodeJobsList;
        }
        //
        // Journal Modifications
        //
        public void cleanJournalModifSQL(int numID, int type)
        {
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                // Takes myConnectionString, the same string the other methods that change rows
                // use.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //
                    // nettoyage
                    //
                    string myQuery = "DELETE FROM JournalModif WHERE ((" +
                        "(JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + ")" +
                        ");";
                    // Removes every journal row for this item and type, whichever machine wrote it
                    // and whether it is still locked or done.
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("cleanJournalModif error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + durationReal + "ms");
            }
        }

        public int signaleChangementPourMediaItemSQL(int IDMachine, int numID, int type, string user)
        {
            // Stays 0 if anything fails, so 0 means no row was created or its counter could not be
            // read; finChangementPourMediaItemSQL takes 0 as the signal to insert a fresh row.
            int returnCompteur = 0;
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Opens a lock: done is stored as 0 and unlockDate is not set here, so the row
                    // stays open until finChangementPourMediaItemSQL updates it; while done is 0,
                    // verifieChangementPourMediaItemSQL on other machines reports this user.
                    string myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (" +
                        "'" + IDMachine.ToString() + "'," +
                        "'" + type.ToString() + "'," +
                        "'" + numID.ToString() + "'," +
                        "@maDate," +
                        "'0'," +
                        "@user" +
                        ");";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    // lockDate is this machine's local clock at the moment of the call.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    // A null user is stored as an empty string.
                    if (user == null)
                    {
                        myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Read on the same open connection right after the insert, so it gives the
                    // identity value generated by that insert; the caller later passes it back as
                    // compteurJournalModif.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    returnCompteur = Convert.ToInt32(myCommand.ExecuteScalar());


                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug(fromWho + " signaleChangementPourMediaItem error: " + ex.Message);
                // The argument values are logged only when user is non-null.
                if (user != null)
                {
                    TVT.AjouteDebug("IDMachine=" + IDMachine.ToString() + " numID=" + numID.ToString() + " type=" + type.ToString() + " user=" + user);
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
            if (TVT.traceDuration)
            {
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + durationReal + "ms");
            }
            // The counter the caller needs to close this lock, or 0.
            return returnCompteur;
        }



        public void finChangementPourMediaItemSQL(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;

            // Declared outside the try so the catch can log the exact statement that failed.
            string myQuery = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand;
                    // A zero counter, as signaleChangementPourMediaItemSQL returns on failure,
                    // takes the insert path and writes an already finished row; any other value
                    // closes the existing row with that compteur.
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery = myQuery + "'" + IDMachine.ToString() + "',";
                        myQuery = myQuery + "'" + type.ToString() + "',";
                        myQuery = myQuery + "'" + numID.ToString() + "',";
                        myQuery = myQuery + "@maDate,";
                        myQuery = myQuery + "@maDate1,";
                        myQuery = myQuery + "'" + done.ToString() + "');";

                        myCommand = new SqlCommand(myQuery);
                        // The two dates come from two separate DateTime.Now reads, so unlockDate
                        // can be slightly later than lockDate.
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    }
                    else
                    {
                        // Only unlockDate and done change on the row with this compteur; with done
                        // 1 and a fresh unlockDate the row counts as a change for
                        // verifieChangementPourMediaItemSQL, while chercheChangementsSQL looks
                        // only at unlockDate and type.
                        myQuery = "UPDATE JournalModif SET";
                        myQuery = myQuery + " JournalModif.[unlockDate]=@maDate1,JournalModif.[done]='" + done.ToString() + "'";
                        myQuery = myQuery + " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                        myCommand = new SqlCommand(myQuery);
                        // unlockDate is the value the other journal queries compare against their
                        // dt.
                        myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    }
                    myCommand.Connection = myConnection;
                    // An unknown compteur matches no row and the update changes nothing, without
                    // an error.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);

                TVT.AjouteDebug("finChangementPourMediaItem error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + durationReal + "ms");
            }
        }

        public string verifieChangementPourMediaItemSQL(int IDMachine, int numID, int type, DateTime dt)
        {
            // Result: empty when no row matches, the stored user when another machine still holds
            // the item (done 0), or the literal "changed" when another machine finished it with
            // done 1 after dt.
            string user = "";
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Rows written by IDMachine itself are excluded, so a machine never sees its
                    // own locks or changes; done values other than 0 and 1 never match.
                    string myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])=" + type.ToString() + ") AND " +
                        "((JournalModif.[numID])=" + numID.ToString() + ") AND " +
                        "(((JournalModif.[done])=0) OR " + //le mediaitem est encore vérouillé
                        "(((JournalModif.[unlockDate])>@maDate) AND ((JournalModif.[done])=1) " + //le mediaitem a une plus grande date de dévérouillage
                        ")));";

                    SqlCommand myCommand = new SqlCommand(myQuery) { Connection = myConnection };
                    // dt is the caller's cutoff: a done row counts only if it was unlocked
                    // strictly after it.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Only the first matching row is read; with no ORDER BY, which row comes first
                    // is not fixed, so when both a locked and a finished row match, the answer can
                    // be either the user or "changed".
                    if (myReader.Read())
                    {
                        // A lock row stored with an empty user also yields an empty string here.
                        user = myReader["user"].ToString();
                        string donestr = myReader["done"].ToString();
                        // done is read as text and parsed by myIntParse; only the value 1 turns
                        // the answer into "changed".
                        int done = myIntParse(donestr);
                        if (done == 1)
                        {
                            user = "changed";
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug(fromWho + " verifieChangementPourMediaItemCE error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + durationReal + "ms");
            }
            // Callers tell the three outcomes apart only by this string.
            return user;
        }

        public bool chercheChangementsBoolSQL(int IDMachine, DateTime dt)
        {
            // Same filter as chercheChangementsSQL, but it only asks whether any row exists, and
            // it writes no duration trace.
            bool hasChanges = false;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Type 1 rows are never counted, and a row whose unlockDate is NULL fails the
                    // > comparison in SQL, so it never counts as a change.
                    string myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])<>1) AND " +
                        "(JournalModif.[unlockDate])>@maDate);";

                    SqlCommand myCommand = new SqlCommand(myQuery) { Connection = myConnection };
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // One row is enough to answer; the rest of the result is not fetched.
                    if (myReader.Read())
                    {
                        hasChanges = true;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug(fromWho + " chercheChangementsBoolSQL error: " + ex.Message);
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
            // False both when nothing changed and when the query failed.
            return hasChanges;
        }
        public List<changementsBase> chercheChangementsSQL(int IDMachine, DateTime dt)
        {
            // Null when nothing matches or the query fails before the first row; otherwise one
            // entry per distinct (type, numID, IDMachine).
            List<changementsBase> myChangementsIDList = null;
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // With IDMachine in the DISTINCT list, an item changed by two other machines
                    // appears twice, while repeated changes by one machine since dt collapse: rows
                    // (2,15,M3), (2,15,M3), (2,15,M4) give two entries.
                    string myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (" +
                        "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND " +
                        "((JournalModif.[type])<>1) AND " +
                        "(JournalModif.[unlockDate])>@maDate);";

                    SqlCommand myCommand = new SqlCommand(myQuery) { Connection = myConnection };
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        if (myChangementsIDList == null)
                        {
                            myChangementsIDList = new List<changementsBase>();
                        }
                        changementsBase ch = new changementsBase();
                        string ttype = myReader["type"].ToString();
                        string tnumID = myReader["numID"].ToString();
                        string tIDMachine = myReader["IDMachine"].ToString();
                        // Values go through ToString and myIntParse rather than typed getters.
                        ch.type = myIntParse(ttype);
                        ch.id = myIntParse(tnumID);
                        ch.IDMachine = myIntParse(tIDMachine);
                        myChangementsIDList.Add(ch);
                    }
                    myReader.Close();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug(fromWho + " chercheChangementsCE error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                // The duration of this query is logged under the verifieChangementPourMediaItem
                // label.
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + durationReal + "ms");
            }
            return myChangementsIDList;
        }

        /// <summary>
        /// Looks up a server row by company and key, first in the company_url form, then by plain
        /// company, and on a key match stamps Last Connexion and stores myDatas in the URL column.
        /// Returns that row's compteur, or 0 when nothing matched; problem receives the row's
        /// Problem value and message collects a text trace of each step.
        /// </summary>
        public int findServeurSQL(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            int serveurID = 0;
            // dts is reset to an empty string on every call.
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
                    string temp1 = "";
                    // doit becomes true only when a row's company and key1 both match; it decides
                    // whether the by-name pass runs.
                    bool doit = false;



                    //
                    // did company with the URL of the server?
                    //
                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=@company);";
                    // Any url except the empty string, null included, runs this pass.
                    if (url != "")
                    {
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        // A null company is sent as an empty string.
                        myCommand.Parameters.Add("@company", System.Data.SqlDbType.NVarChar).Value = company ?? "";
                        SqlDataReader myReader = myCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            sCompany = myReader["Company"].ToString();
                            // The row matches only if the caller's company equals the stored
                            // Company plus "_" plus url: Company "A" and url "u" need company
                            // "A_u", and the WHERE clause already requires Name to equal that same
                            // string.
                            sCompany = sCompany + "_" + url;
                            string tt = myReader["compteur"].ToString();
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                message += "company Trouvée! company_url=" + company + "\r\n";
                                // key1 must equal key exactly; a company match with another key is
                                // noted in message and the scan moves to the next row.
                                if (sKey == key)
                                {
                                    message += "même key!!\r\n";
                                    doit = true;
                                    serveurID = 0;
                                    try
                                    {
                                        // If myIntParse throws, serveurID stays 0, which later
                                        // skips the update.
                                        serveurID = myIntParse(tt);
                                    }
                                    catch
                                    {

                                    }
                                    temp1 = myReader["Problem"].ToString();
                                    try
                                    {
                                        // int.Parse throws on an empty or non-numeric Problem,
                                        // leaving problem at the caller's value; both the catch
                                        // and the next line break, so the first key match always
                                        // ends the scan.
                                        problem = int.Parse(temp1);
                                    }
                                    catch
                                    {

                                        break;
                                    }
                                    break;
                                }
                                else
                                {
                                    message += "not the same key!\r\n";
                                }
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }

                    //
                    // Serveur by name.
                    //
                    if (!doit)
                    {
                        // Runs only when the first pass found no key match: same query, but the
                        // row's Company must equal company directly.
                        myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=@company);";
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@company", System.Data.SqlDbType.NVarChar).Value = company ?? "";
                        SqlDataReader myReader = myCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            sCompany = myReader["Company"].ToString();
                            string tt = myReader["compteur"].ToString();
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    serveurID = 0;
                                    try
                                    {
                                        serveurID = myIntParse(tt);
                                    }
                                    catch
                                    {

                                    }
                                    temp1 = myReader["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(temp1);
                                    }
                                    catch
                                    {

                                        break;
                                    }
                                    break;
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

                    // The row is changed only when a nonzero id was found; Last Connexion set here
                    // is what findServeur1SQL later compares as text.
                    if (serveurID != 0)
                    {
                        message = message + "ID=" + serveurID.ToString() + "\r\n";
                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]=@maDate,Serveurs.[URL]=@URL";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + serveurID.ToString() + ");";
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        // The URL column receives myDatas, not url. The size is (length+1)*2, so
                        // 10 characters give 22; null or empty is stored as an empty string with
                        // size 255.
                        if (myDatas == null || myDatas == "")
                        {
                            myCommand.Parameters.Add("@URL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille = myDatas.Length;
                            taille++;
                            myCommand.Parameters.Add("@URL", System.Data.SqlDbType.NVarChar, taille * 2).Value = myDatas;
                        }
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        message += "ID=0!!!\r\n";
                    }

                    if (!doit)
                    {
                        message += "doit=false!!!\r\n";
                        serveurID = 0;
                    }
                }
                else
                {
                    message += "myConnection is null \r\n";
                }
            }
            catch (Exception ex)
            {
                // An exception after the id was found, for instance during the UPDATE, still
                // returns that id; the text goes to both error and message.
                error = "findAndroid " + ex.Message;
                message += " exception: " + ex.Message;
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
            // 0 when no pass matched; otherwise the matched row's compteur.
            return serveurID;
        }

        //
        // find serveur 
        //
        public bool findServeur1SQL(int ID, string dts, ref string dtsBase, ref string name)
        {
            bool okOK = false;
            dtsBase = "";
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Looks up the one server row whose compteur equals ID.
                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // Last Connexion is turned into text with ToString, which follows the
                        // current culture, so dts must be formatted the same way to compare equal.
                        dtsBase = myReader["Last Connexion"].ToString();
                        if (dtsBase == dts)
                        {
                            okOK = true;
                        }
                        // name is set only when the row exists; otherwise it keeps the caller's
                        // value and error names the missing id.
                        name = myReader["Company"].ToString();
                    }
                    else
                    {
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
            // True only on an exact text match of the stored time with dts.
            return okOK;
        }

        /// <summary>
        /// Registers or re-keys a server by company name: the first row whose Company equals
        /// serveurName gets key1 replaced and Problem reset to 0; when none matches, a row is
        /// inserted and its new compteur returned.
        /// </summary>
        public int findServeur2SQL(string serveurName, string key)
        {
            int serveurID = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand;
                    string myQuery = "SELECT * FROM Serveurs;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    string nomCompagnie = "";
                    bool find = false;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        nomCompagnie = myReader["Company"].ToString();
                        string tt = myReader["compteur"].ToString();
                        // Reset on every row so it holds the current row's compteur; after the
                        // break it is the matching row's id.
                        serveurID = 0;
                        try
                        {
                            serveurID = myIntParse(tt);
                        }
                        catch
                        {

                        }
                        // Exact, case-sensitive comparison; a null serveurName never equals a
                        // value read through ToString.
                        if (serveurName == nomCompagnie)
                        {
                            find = true;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (find)
                    {
                        myQuery = "UPDATE Serveurs SET Serveurs.[key1]=@key1,Serveurs.[Problem]='0'";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + serveurID.ToString() + ");";
                        myCommand = new SqlCommand(myQuery);
                        if (key == null || key == "")
                        {
                            myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille1 = key.Length;
                            taille1++;
                            // Size is (length+1)*2: a 5-character key gives 12.
                            myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, taille1 * 2).Value = key;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        // With no match, serveurID still holds the last scanned row's id; the
                        // identity read below replaces it.
                        myQuery = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                        myQuery = myQuery + "@Company,";
                        myQuery = myQuery + "@key1);";
                        myCommand = new SqlCommand(myQuery);
                        if (serveurName == null || serveurName == "")
                        {
                            myCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille = serveurName.Length;
                            taille++;
                            myCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar, taille * 2).Value = serveurName;
                        }
                        if (key == null || key == "")
                        {
                            myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int taille1 = key.Length;
                            taille1++;
                            myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, taille1 * 2).Value = key;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // Read on the same connection right after the insert, so it gives the new
                        // row's compteur.
                        myCommand.CommandText = "Select @@Identity";
                        serveurID = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();

                    }
                }
            }
            catch (Exception ex)
            {
                error = "findServeur2CE " + ex.Message;
                // Any failure returns 0, even if an update or insert had already gone through.
                serveurID = 0;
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
            return serveurID;
        }


        public void resetJournalModifSQL()
        {
            SqlConnection myConnection = null;
            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Journal is emptied first, then JournalModif; if the first delete throws, the
                    // second is not run, and there is no transaction around the two.
                    myConnection.Open();

                    //
                    // nettoyage Journal
                    //
                    string myQuery = "DELETE FROM Journal;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    //
                    // nettoyage JournalModif
                    //
                    myQuery = "DELETE FROM JournalModif;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("resetJournalModif error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("resetJournalModif: duration of SQL: " + durationReal + "ms");
            }
        }
        public void clearJobsSQL()
        {
            SqlConnection myConnection = null;

            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Deletes every row in Jobs, with no filter.
                    string myQuery = "DELETE FROM Jobs;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("clearJobs error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + durationReal + "ms");
            }
        }
        public void clearInfosIDSQL(int id)
        {
            SqlConnection myConnection = null;

            int ticks0 = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    // Removes everything tied to one id from RensDate, RensNum, RensString and
                    // RensMemo by numId, then from databaseValidation by databaseId; the deletes
                    // run one after another without a transaction, so a failure keeps the earlier
                    // deletes and skips the later ones.
                    string myQuery = "DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();


                    myQuery = "DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myQuery = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                // Errors and the duration below are logged under the clearJobs label.
                TVT.AjouteDebug("clearJobs error: " + ex.Message);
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
                int ticks1 = Environment.TickCount & int.MaxValue;
                int durationReal = (ticks1 - ticks0) & int.MaxValue;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + durationReal + "ms");
            }
        }

        //-----------------------------------
        public List<IPTVChannel> getIPTVChannelsListSQL(int company_ID)
        {
            // Starts as an empty list, so callers get an empty list, not null, when there are no
            // channels or the query fails.
            List<IPTVChannel> listUsers = new List<IPTVChannel>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // All channels, sorted by name.
                    string myQuery = "SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;";
                    SqlCommand myCommand = new SqlCommand(myQuery) { Connection = myConnection };
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        IPTVChannel user = new IPTVChannel();
                        // Positions: 0 compteur, 1 number, 2 name, 3 logo; a NULL leaves that
                        // IPTVChannel field at its initial value.
                        if (!myReader.IsDBNull(0))
                        {
                            user.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            user.number = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            user.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            user.logo = myReader.GetString(3);
                        }
                        listUsers.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // error keeps the message as well as the log, and the list holds whatever rows
                // were read before the failure.
                error = ex.Message;
                TVT.AjouteDebug("getIPTVChannelsListCE: error:" + error);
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
            return listUsers;
        }

        //
        public void TVTIPTVChannelUpdateSQL(IPTVChannel user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Rewrites name, logo and number of the channel whose compteur matches; number
                    // is written into the text while name and logo go as parameters.
                    string myQuery = "UPDATE IPTVChannels SET IPTVChannels.[name]=@name,IPTVChannels.[logo]=@logo,";
                    myQuery = myQuery + "IPTVChannels.[number]='" + user.number.ToString() + "'";
                    myQuery = myQuery + " WHERE ((IPTVChannels.compteur)=" + user.compteur.ToString() + ");";

                    // The statement text is logged on every call, not only when traceDuration is
                    // set; the parameter values are not in it.
                    TVT.AjouteDebug("TVTIPTVChannelUpdate:" + myQuery);
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    // A null name or logo is stored as an empty string; both parameters are
                    // declared with size 50.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = user.name ?? "";
                    myCommand.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 50).Value = user.logo ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures only set error; nothing is logged.
                error = ex.Message;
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
        /// Needs a connection the caller has already opened and does not catch, so failures reach
        /// the caller; it only reads myConnection and does not replace it.
        /// </summary>
        public void TVTIPTVChannelDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string myQuery = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=" + id.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        public void TVTIPTVChannelDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Exceptions from the helper land in this catch, which only sets error.
                    TVTIPTVChannelDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
