/*
 * Maintains a SQL Server database through short ADO.NET calls. It registers servers and their
 * keys, wipes journals, jobs, per-id info rows or most tables at once, reads and edits IPTV
 * channels and technician assignments, and keeps dated file copies of the database. Methods that
 * query the database open their own SqlConnection in a using block, run their statements in order
 * on it, and let disposal close it; the two list readers use myConnectionStringRead and the rest
 * use myConnectionString or a string passed in. Apart from TVTIPTVChannelDelete1SQL, failures are
 * caught and go to the shared error field, to AjouteDebugSQL, or to both. Multi-statement methods
 * run without a transaction, so statements already executed stay applied when a later one fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using System.Text;

using System.IO;
using System.Web;
using System.Security.Cryptography;



using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase  {

/// <summary>
/// Returns the compteur of the Serveurs row whose Company equals serveurName, after setting that
/// row's key1 and resetting Problem to '0'. When no row matches, including when the table is empty,
/// it inserts a new row and returns the new identity. Any exception yields 0, with the message in
/// error.
/// </summary>
public int findServeur2SQL(string serveurName, string key)
{
    int result = 0;

    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            // The whole table is scanned on the client rather than filtered in SQL, and the match
            // test is an exact, case-sensitive string equality.
            string cmdText = "SELECT * FROM Serveurs;";
            string str1 = "";
            bool found = false;

            using (SqlCommand myCommand = new SqlCommand(cmdText, myConnection))
            using (SqlDataReader reader = myCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    str1 = reader["Company"].ToString();
                    string str2 = reader["compteur"].ToString();
                    // Reset before each parse so that a row whose compteur fails to parse reports
                    // 0 instead of carrying the previous row's number.
                    result = 0;
                    try
                    {
                        result = myIntParse(str2);
                    }
                    catch
                    {
                        // ignore parse errors
                    }

                    // A null serveurName never matches, because ToString on the Company column
                    // always gives a string (empty for DBNull). A null name therefore falls
                    // through to the insert and is stored as an empty Company.
                    if (serveurName == str1)
                    {
                        found = true;
                        // Breaking here leaves result holding the matching row's compteur, which
                        // the UPDATE below uses as its key.
                        break;
                    }
                }
            }

            // The update and the insert run only after the reader's using block has ended, because
            // a SqlConnection without multiple active result sets cannot run another command while
            // a reader is open on it.
            if (found)
            {
                cmdText = "UPDATE Serveurs SET Serveurs.[key1]=@key1,Serveurs.[Problem]='0' WHERE ((Serveurs.compteur)=@compteur);";
                using (SqlCommand myCommand = new SqlCommand(cmdText, myConnection))
                {
                    // Example: if the matching row has compteur 7, this updates row 7 and the
                    // method returns 7.
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = result;
                    // Size -1 declares NVarChar(max), so the key is sent without a length limit,
                    // and a null key is stored as an empty string.
                    myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = key ?? "";
                    myCommand.ExecuteNonQuery();
                }
            }
            else
            {
                cmdText = "INSERT INTO Serveurs([Company],[key1]) VALUES (" +
                          "@Company," +
                          "@key1);";
                using (SqlCommand myCommand = new SqlCommand(cmdText, myConnection))
                {
                    myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, -1).Value = serveurName ?? "";
                    myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, -1).Value = key ?? "";
                    myCommand.ExecuteNonQuery();

                    // get identity
                    myCommand.CommandText = "Select @@Identity";
                    // @@Identity is the last identity generated in this session, so it has to run
                    // on the same connection right after the INSERT. Reusing myCommand keeps it
                    // there, and Convert.ToInt32 turns the numeric result into an int.
                    result = Convert.ToInt32(myCommand.ExecuteScalar());
                }
            }
        }
        catch (Exception ex)
        {
            // On any failure, whether in the scan, the update or the insert, the method returns 0.
            error = "findServeur2CE " + ex.Message;
            result = 0;
            try
            {
                // The using block disposes the connection either way; the inner catch stops a
                // failing close from escaping the method.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                    myConnection.Close();
            }
            catch
            {
                // ignore
            }
        }
    }

    return result;
}


        /// <summary>
        /// Empties Journal, then JournalModif. If the first DELETE throws, the second is skipped,
        /// and the message goes only to AjouteDebugSQL, leaving error untouched.
        /// </summary>
        public void resetJournalModifSQL()
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "DELETE FROM Journal;";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.ExecuteNonQuery();
            }

            mySQLcmd = "DELETE FROM JournalModif;";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            AjouteDebugSQL("resetJournalModif error: " + ex.Message);
        }
    }
}

/// <summary>
/// Deletes every row of Jobs. A failure is only logged through AjouteDebugSQL.
/// </summary>
public void clearJobsSQL()
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "DELETE FROM Jobs;";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            AjouteDebugSQL("clearJobs error: " + ex.Message);
        }
    }
}

/// <summary>
/// Removes every info row tied to one id: RensDate, RensNum, RensString and RensMemo are matched on
/// numId, and databaseValidation on databaseId. The five DELETEs run in this order without a
/// transaction, so a failure partway leaves the earlier tables already cleared. An id with no rows
/// simply deletes nothing.
/// </summary>
public void clearInfosIDSQL(int id)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "DELETE FROM RensDate WHERE (((RensDate.numId)=@id));";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                // Each statement gets its own @id parameter because parameters belong to a
                // SqlCommand, and a new command is built for every statement.
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }

            mySQLcmd = "DELETE FROM RensNum WHERE (((RensNum.numId)=@id));";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }

            mySQLcmd = "DELETE FROM RensString WHERE (((RensString.numId)=@id));";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }

            mySQLcmd = "DELETE FROM RensMemo WHERE (((RensMemo.numId)=@id));";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }

            mySQLcmd = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=@id);";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            AjouteDebugSQL("clearJobs error: " + ex.Message);
        }
    }
}

/// <summary>
/// Returns every IPTVChannels row ordered by name, mapped by column position: 0 compteur, 1 number,
/// 2 name, 3 logo. Because the query uses SELECT *, those positions depend on the table's column
/// order. A null column leaves that field as the new IPTVChannel has it, and on failure the list
/// holds the rows read before the error.
/// </summary>
public List<IPTVChannel> getIPTVChannelsListSQL(int company_ID)
{
    List<IPTVChannel> user = new List<IPTVChannel>();

    using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            using (SqlDataReader myReader = myCommand.ExecuteReader())
            {
                while (myReader.Read())
                {
                    IPTVChannel p = new IPTVChannel();
                    if (!myReader.IsDBNull(0)) p.compteur = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) p.number = myReader.GetInt32(1);
                    // GetString and GetInt32 throw InvalidCastException when a column holds
                    // another type; the catch then turns that into a partial list.
                    if (!myReader.IsDBNull(2)) p.name = myReader.GetString(2);
                    if (!myReader.IsDBNull(3)) p.logo = myReader.GetString(3);
                    user.Add(p);
                }
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("getIPTVChannelsListCE: error:" + error);
        }
    }

    return user;
}
/// <summary>
/// Overwrites name, logo and number of the IPTVChannels row whose compteur equals user.compteur. A
/// compteur matching no row changes nothing and raises no error, and failures only set error.
/// </summary>
public void TVTIPTVChannelUpdateSQL(IPTVChannel user)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "UPDATE IPTVChannels SET IPTVChannels.[name]=@name,IPTVChannels.[logo]=@logo,IPTVChannels.[number]=@number WHERE ((IPTVChannels.compteur)=@compteur);";
            // Only the statement text with its parameter names is logged, not the values being
            // written.
            AjouteDebugSQL("TVTIPTVChannelUpdate:" + mySQLcmd);

            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                // Null strings are sent as empty strings, so these columns never receive NULL from
                // this method; both parameters are declared as NVarChar of size 50.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name ?? "";
                myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo ?? "";
                myCommand.Parameters.Add("@number", SqlDbType.Int).Value = user.number;
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
    }
}

/// <summary>
/// Deletes one IPTVChannels row by compteur on a connection the caller has already opened. Nothing
/// here opens, closes or catches, so exceptions reach the caller, and the ref parameter is only
/// read.
/// </summary>
public void TVTIPTVChannelDelete1SQL(ref SqlConnection myConnection, int id)
{
    string mySQLcmd = "DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=@id));";
    using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
    {
        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
        myCommand.ExecuteNonQuery();
    }
}

public void TVTIPTVChannelDeleteSQL(int id)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();
            // A using variable cannot be passed by ref, so the connection is copied into a local
            // first; both variables refer to the same open connection.
            SqlConnection connection = myConnection;
            TVTIPTVChannelDelete1SQL(ref connection, id);
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
    }
}

/// <summary>
/// Inserts a channel and writes the new identity back into user.compteur. Once the connection
/// opens, null name and logo are replaced on the caller's object itself, so they read as empty
/// strings afterwards even if the insert fails.
/// </summary>
public void TVTIPTVChannelAddSQL(IPTVChannel user)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQLcmd = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (@name,@logo,@number);";
            // The name is logged before the null check, so a null name logs only the prefix.
            AjouteDebugSQL("TVTIPTVChannelAdd:" + user.name);

            if (user.name == null) user.name = "";
            if (user.logo == null) user.logo = "";

            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                // Size -1 declares NVarChar(max) here, unlike the 50-character parameters in the
                // update.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = user.name ?? "";
                myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, -1).Value = user.logo ?? "";
                myCommand.Parameters.Add("@number", SqlDbType.Int).Value = user.number;
                myCommand.ExecuteNonQuery();

                // get identity
                mySQLcmd = "Select @@Identity";
                myCommand.CommandText = mySQLcmd;
                // The identity query runs on the same command and connection right after the
                // INSERT, so it reads the identity that INSERT generated. If anything fails
                // earlier, user.compteur keeps its previous value.
                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
        }
    }
}

/// <summary>
/// Reads the logical names of the data and log files stored in a backup through RESTORE
/// FILELISTONLY, where each result row describes one file. Rows of Type D set DataName, rows of
/// Type L set LogName, other types are ignored, and when several rows share a type the last one
/// read wins. Returns the filled object (left as constructed if nothing matches), or null after
/// logging a failure.
/// </summary>
private DatabaseFileList GetDatabaseFileList(string connectionString, string localDatabasePath)
{
    try
    {
        using (SqlConnection conn = new SqlConnection(connectionString))
        {
            // RESTORE reads the file from the SQL Server instance's own disk, so localDatabasePath
            // must be reachable from that server; it is passed as a parameter, and the
            // interpolated string has no placeholders.
            string sql = $"RESTORE FILELISTONLY FROM DISK = @localDatabasePath";
            conn.Open();

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@localDatabasePath", localDatabasePath);

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    DatabaseFileList list = new DatabaseFileList();
                    while (reader.Read())
                    {
                        // Type 'D' = Data, 'L' = Log
                        string fileType = reader["Type"].ToString();
                        switch (fileType)
                        {
                            case "D":
                                list.DataName = reader["LogicalName"].ToString();
                                break;
                            case "L":
                                list.LogName = reader["LogicalName"].ToString();
                                break;
                        }
                    }
                    // Returning from inside the using blocks still disposes the reader, the
                    // command and the connection.
                    return list;
                }
            }
        }
    }
    catch (Exception ex)
    {
        error = ex.Message;
        AjouteDebugSQL("GetDatabaseFileList error:" + error);
    }
    return null;
}

        /// <summary>
        /// Clears most application tables on one connection in the order below, keeping the local
        /// company: Companies and mainOptions are filtered on myCompanyID, and every other listed
        /// table is emptied. Each DELETE commits on its own, so an error stops the sequence,
        /// leaving earlier tables empty and later ones untouched; the message goes to error and
        /// AjouteDebugSQL. Example: with myCompanyID 3, only Companies rows with companyID 3 and
        /// mainOptions rows with company_ID 3 remain.
        /// </summary>
        public void resetDatabaseSQL(int myCompanyID)
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionString))
            {
                try
                {
                    myConnection.Open();
                        string mySQLcmd;

                        // on efface les MediaItems
                        mySQLcmd = "DELETE FROM MediaItems;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les RensDate 
                        mySQLcmd = "DELETE FROM RensDate;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les RensNum 
                        mySQLcmd = "DELETE FROM RensNum;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les RensString 
                        mySQLcmd = "DELETE FROM RensString;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les RensMemo 
                        mySQLcmd = "DELETE FROM RensMemo;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

 
                        // on efface les schedules 
                        mySQLcmd = "DELETE FROM Schedules;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les ScheduleLevels 
                        mySQLcmd = "DELETE FROM ScheduleLevels;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les ScheduleGroupes 
                        mySQLcmd = "DELETE FROM ScheduleGroups;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les ScheduleElements 
                        mySQLcmd = "DELETE FROM ScheduleElements;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les ScheduleElementsItems 
                        mySQLcmd = "DELETE FROM ScheduleElementItems;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les Companies sauf la companie local
                        mySQLcmd = "DELETE FROM Companies WHERE ((Companies.companyID)<>@myCompanyID);";
                        // Rows whose companyID is NULL are kept too, since NULL <> @myCompanyID is
                        // unknown rather than true, and DELETE removes only rows where the
                        // condition is true.
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                        myCommand.Parameters.Add("@myCompanyID", SqlDbType.Int).Value = myCompanyID;
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les users 
                        mySQLcmd = "DELETE FROM users;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les logs 
                        mySQLcmd = "DELETE FROM logs;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        // on efface les logsStats 
                        mySQLcmd = "DELETE FROM logsStats;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();

                        }

                        // on efface les usersLog 
                        mySQLcmd = "DELETE  FROM usersLog;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }

                        mySQLcmd = "DELETE FROM usersOptions;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                    {
                        myCommand.ExecuteNonQuery();
                    }

                        // Same filter as Companies but on company_ID, so mainOptions rows with
                        // NULL there also survive.
                        mySQLcmd = "DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>@myCompanyID);";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.Parameters.Add("@myCompanyID", SqlDbType.Int).Value = myCompanyID;
                            myCommand.ExecuteNonQuery();
                        }
                        // These statements repeat resetJournalModifSQL and clearJobsSQL inline on
                        // the same connection.
                        mySQLcmd = "DELETE FROM Journal;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM JournalModif;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM Jobs;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM masterDBKeywords;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        // Computers, ComputersStates, ComputersProblems, databaseValidation and
                        // MediasDatabases are emptied completely, with no company filter.
                        mySQLcmd = "DELETE FROM Computers;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM ComputersStates;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM ComputersProblems;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM databaseValidation;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        mySQLcmd = "DELETE FROM MediasDatabases;";
                        using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
                        {
                            myCommand.ExecuteNonQuery();
                        }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    AjouteDebugSQL("resetDatabaseCE: error:" + error);
                }
            }
        }
        /// <summary>
        /// Prunes dated backups in databasePath\backups and keeps one of them. It probes the 28
        /// days from three to thirty days before now, building each name from the database name
        /// without its extension, a dash, the date as yyyy-MM-dd, a dot and TVT.extDB. Matches are
        /// collected newest first, and every one but the last collected, which is the oldest found,
        /// is deleted. Files for today and the two previous days are never probed, so they are
        /// never removed here.
        /// </summary>
        public void cleanBackupDatabaseSQL(string databasePath, string databaseName)
        {
            try
            {
                List<String> conserve = new List<String>();
                DateTime myDate = DateTime.Now;

                // A name without a dot gives lastDot -1, and Substring(0, -1) throws
                // ArgumentOutOfRangeException, which the catch logs, so nothing is deleted.
                int lastDot = databaseName.LastIndexOf(".");
                String extDatabase = databaseName.Substring(lastDot + 1);
                String noextDatabase = databaseName.Substring(0, lastDot);

                // The first step moves back two days and each loop pass one more before building
                // the name, so the probed dates run from now minus 3 days down to now minus 30
                // days.
                TimeSpan aDay = new TimeSpan(2, 0, 0, 0, 0);
                myDate = myDate.Subtract(aDay);
                for (int i = 0; i < 28; i++)
                {
                    aDay = new TimeSpan(1, 0, 0, 0, 0);
                    myDate = myDate.Subtract(aDay);

                    // Example: for databaseName "base.mdf" the probed file is
                    // backups\base-yyyy-MM-dd followed by a dot and TVT.extDB, whatever extension
                    // databaseName itself had.
                    String sa = noextDatabase + "-" + myDate.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                    String saveDatabase = databasePath + "\\backups\\" + sa;
                    if (System.IO.File.Exists(saveDatabase))
                    {
                        conserve.Add(saveDatabase);
                    }
                }
                //il faut conserver au moins une base   
                if (conserve.Count > 1)
                {
                    // With a single match nothing is deleted. With four matches found 3, 9, 15 and
                    // 30 days back, indexes 0 to 2 are deleted and the 30-day file at index 3
                    // stays.
                    for (int i = 0; i < (conserve.Count - 1); i++)
                    {
                        System.IO.File.Delete(conserve[i]);

                    }
                }
            }
            catch (Exception ex)
            {
                // A failing File.Delete stops the loop and leaves the remaining older files in
                // place.
                AjouteDebugSQL("backupDatabase error:" + ex.Message);
            }
        }
        /// <summary>
        /// Copies the file at databasePath\databaseName into databasePath\backups under today's
        /// dated name, after first calling cleanBackupDatabase. At most one copy is made per day: a
        /// file already present for today's date is left as it is. Any failure inside the try, such
        /// as a name without a dot or a missing source file, is logged through AjouteDebugSQL.
        /// </summary>
        public void backupDatabaseSQL(string databasePath, string databaseName)
        {
            // This call sits outside the try block, so an exception it raises leaves the method
            // before any copy is attempted.
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                DateTime myDate = DateTime.Now;

                int lastDot = databaseName.LastIndexOf(".");
                String extDatabase = databaseName.Substring(lastDot + 1);
                String noextDatabase = databaseName.Substring(0, lastDot);

                // The date uses local time, so the once-per-day rule follows the machine's clock;
                // the name has the same layout cleanBackupDatabaseSQL probes for.
                String sa = noextDatabase + "-" + myDate.ToString("yyyy-MM-dd") + "." + TVT.extDB;
                String saveDatabase = databasePath + "\\backups\\" + sa;
                String localDatabase = databasePath + "\\" + databaseName;

                if (!System.IO.File.Exists(saveDatabase))
                {
                    // Called with the full path of the copy, before File.Copy, which needs the
                    // backups folder to exist.
                    TVT.creeTousDirectory(saveDatabase);
                    // Overwrite is true, but after the existence check it only matters if the file
                    // appears between the check and the copy.
                    System.IO.File.Copy(localDatabase, saveDatabase, true);
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("backupDatabase error:" + ex.Message);
            }
        }

        /// <summary>
        /// Sets masterLevel on the ScheduleLevels row with the given compteur. A compteur with no
        /// match changes nothing and raises nothing, and failures go to AjouteDebugSQL and error.
        /// </summary>
        public void updateSLLEltSQL(int compteur, int level)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();
            string mySQLcmd = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]=@level WHERE ((ScheduleLevels.[compteur])=@compteur);";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@level", SqlDbType.Int).Value = level;
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            if (ex.Message != null) AjouteDebugSQL("updateSLLEltSQL error:" + ex.Message);
            error = ex.Message;
        }
    }
}

/// <summary>
/// Same as updateSLLEltSQL but writes MediaItems.masterLevel, keyed on MediaItems.compteur.
/// </summary>
public void updateMILEltSQL(int compteur, int level)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();
            string mySQLcmd = "UPDATE MediaItems SET MediaItems.[masterLevel]=@level WHERE ((MediaItems.[compteur])=@compteur);";
            using (SqlCommand myCommand = new SqlCommand(mySQLcmd, myConnection))
            {
                myCommand.Parameters.Add("@level", SqlDbType.Int).Value = level;
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = compteur;
                myCommand.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            if (ex.Message != null) AjouteDebugSQL("updateMILEltSQL error:" + ex.Message);
            error = ex.Message;
        }
    }
}

/// <summary>
/// Reads EveryWhereTechniciens rows chosen by mode and maps columns 0 to 13 by position, leaving
/// null columns as the new object has them. Mode 1 matches TechnicienId, 2 userLevelId and 3
/// compteur, each against id; mode 4 matches TechnicienId and keeps only rows whose period covers
/// today. Any other mode returns all rows and ignores id. On failure the list holds what was read
/// before the error.
/// </summary>
public List<EveryWhereTechnicien> getEveryWhereTechnicienSQL(int id, string filter = "", int mode = 0)
{
    List<EveryWhereTechnicien> user = new List<EveryWhereTechnicien>();

    using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
    {
        try
        {
            myConnection.Open();

            string mySQL;
            switch (mode)
            {
                case 1:
                    mySQL = "SELECT * FROM EveryWhereTechniciens WHERE TechnicienId=@id ORDER BY StartDate DESC;";
                    break;
                case 2:
                    mySQL = "SELECT * FROM EveryWhereTechniciens WHERE userLevelId=@id ORDER BY TechnicienId DESC;";
                    break;
                case 3:
                    mySQL = "SELECT * FROM EveryWhereTechniciens WHERE compteur=@id ORDER BY TechnicienId DESC;";
                    break;
                case 4:
                    DateTime currentDate = DateTime.Now.Date;
                    // EndDate counts as inclusive for its whole day, because today must be earlier
                    // than EndDate plus one day. Example: StartDate and EndDate both today at
                    // 00:00 give StartDate <= today and today < tomorrow, so the row is returned;
                    // with EndDate yesterday it is not.
                    mySQL = "SELECT * FROM EveryWhereTechniciens " +
                            "WHERE TechnicienId=@id AND StartDate <= @CurrentDate " +
                            "AND @CurrentDate < DATEADD(day, 1, EndDate) ORDER BY StartDate DESC;";
                    break;
                default:
                    mySQL = "SELECT * FROM EveryWhereTechniciens ORDER BY TechnicienId, StartDate DESC;";
                    break;
            }

            using (SqlCommand myCommand = new SqlCommand(mySQL, myConnection))
            {
                // Only the modes whose SQL names @id receive the parameter, since the default
                // query has no placeholder.
                if (mode >= 1 && mode <= 4)
                {
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                }
                if (mode == 4)
                {
                    // Today at midnight, local time, is the single value used for both occurrences
                    // of @CurrentDate, and AddWithValue infers its type from the DateTime.
                    myCommand.Parameters.AddWithValue("@CurrentDate", DateTime.Now.Date);
                }

                using (SqlDataReader myReader = myCommand.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        EveryWhereTechnicien p = new EveryWhereTechnicien();

                        // The positions follow the table's column order because the query uses
                        // SELECT *, so a column added or reordered there shifts these reads.
                        if (!myReader.IsDBNull(0)) p.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) p.TechnicienId = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) p.TechnicienFullName = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) p.userLevelId = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) p.userLevelName = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) p.Created = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6)) p.CreatedId = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) p.CreatedName = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) p.LastUpdated = myReader.GetDateTime(8);
                        if (!myReader.IsDBNull(9)) p.LastUpdatedId = myReader.GetInt32(9);
                        if (!myReader.IsDBNull(10)) p.LastUpdatedName = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) p.StartDate = myReader.GetDateTime(11);
                        if (!myReader.IsDBNull(12)) p.EndDate = myReader.GetDateTime(12);
                        if (!myReader.IsDBNull(13)) p.Extra = myReader.GetString(13);

                        user.Add(p);
                    }
                }
            }

            // By using "using" blocks, the connection will be closed automatically
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL(error);
        }
    }

    return user;
}

/// <summary>
/// EveryWhereTechnicien Update Function
/// </summary>
public EveryWhereTechnicien EveryWhereTechnicienUpdateSQL(EveryWhereTechnicien technicien)
{
    // Writes every editable column of the row whose compteur equals technicien.compteur, while
    // Created, CreatedId and CreatedName are left as stored. Returns the same object on success,
    // even when no row matched, and null after any failure.
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQL = "UPDATE EveryWhereTechniciens SET " +
                "TechnicienId=@TechnicienId,TechnicienFullName=@TechnicienFullName," +
                "userLevelId=@userLevelId,userLevelName=@userLevelName," +
                "LastUpdated=@LastUpdated,LastUpdatedId=@LastUpdatedId,LastUpdatedName=@LastUpdatedName," +
                "StartDate=@StartDate,EndDate=@EndDate,Extra=@Extra WHERE (compteur=@compteur);";

            using (SqlCommand myCommand = new SqlCommand(mySQL, myConnection))
            {
                myCommand.Parameters.Add("@TechnicienId", SqlDbType.Int).Value = technicien.TechnicienId;
                myCommand.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, 512).Value = technicien.TechnicienFullName ?? "";
                myCommand.Parameters.Add("@userLevelId", SqlDbType.Int).Value = technicien.userLevelId;
                myCommand.Parameters.Add("@userLevelName", SqlDbType.NVarChar, 512).Value = technicien.userLevelName ?? "";
                // SqlDbType.DateTime only holds dates from the year 1753 on, so a date field left
                // at DateTime.MinValue makes ExecuteNonQuery throw and the method return null.
                myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                myCommand.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = technicien.LastUpdatedId;
                myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = technicien.LastUpdatedName ?? "";
                myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                // Unlike the name fields, a null Extra is stored as a database NULL rather than an
                // empty string.
                myCommand.Parameters.Add("@Extra", SqlDbType.Text).Value = (object)technicien.Extra ?? DBNull.Value;
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = technicien.compteur;

                myCommand.ExecuteNonQuery();
            }

            // No close needed because using() ensures closing
            return technicien;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("EveryWhereTechnicienUpdateSQL: error:" + error);
        }
    }

    return null;
}

/// <summary>
/// Deletes the EveryWhereTechniciens row whose compteur equals id, and an unknown id silently
/// deletes nothing. Failures go to error and AjouteDebugSQL.
/// </summary>
public void EveryWhereTechnicienDeleteSQL(int id)
{
    using (SqlConnection myConnection = new SqlConnection(myConnectionString))
    {
        try
        {
            myConnection.Open();

            string mySQL = "DELETE FROM EveryWhereTechniciens WHERE (compteur=@id);";

            using (SqlCommand myCommand = new SqlCommand(mySQL, myConnection))
            {
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
            }

            // No close needed since using() handles disposal
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("EveryWhereTechnicienDeleteSQL: error:" + error);
        }
    }
}

    }

}
