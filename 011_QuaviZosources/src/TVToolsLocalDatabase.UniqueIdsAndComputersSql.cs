/*
 * Reads and writes SQL Server tables through SqlClient: a media-to-database link table with a flag
 * column, a pool of random six-digit unique IDs tied to users, the Computers table, SendState3
 * event rows and RoomEvents rows. Each method that touches the database opens its own
 * SqlConnection and runs one statement, or two for inserts that read back the new identity. It
 * then closes and disposes the connection in finally, so no connection or transaction is shared
 * between calls. Reads use myConnectionStringRead and writes use myConnectionString. Database
 * exceptions are caught inside the method that runs the statement and recorded in the shared error
 * field, passed to AjouteDebugSQL, or both. The updateOrCreate methods choose between update and
 * insert from the compteur key, treating 0 as not yet stored.
 */
using Chilkat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using static QuaviZo.sources.TVToolsBasicFunctions;
using static QuaviZo.sources.TVToolsOtherClasses;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Adds one MediasDatabases2 row linking mediaId to databaseId, with recordId already set
        /// to '1', the same value mode 1 of TVTMediasDatabase2SetFlagSQL writes. Failures are only
        /// sent to AjouteDebugSQL; the error field is left untouched.
        /// </summary>
        public void TVTMediasDatabase2AddSQL(int mediaId, int databaseId)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    // Only the two integer arguments are concatenated into the text, each wrapped
                    // in quotes, so SQL Server converts the literals to the column types.
                    string myQuery = "INSERT INTO MediasDatabases2([mediaId],[dataBaseId],[recordId]) VALUES (";
                    SqlCommand cmd;
                    myQuery += "'" + mediaId + "',";
                    myQuery += "'" + databaseId + "',";
                    myQuery += "'1');";

                    cmd = new SqlCommand(myQuery);
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTMediasDatabase2AddSQL error=" + ex.Message);
            }
            finally
            {
                // The connection is closed only if Open succeeded, because Open itself may have
                // thrown. It is disposed in every case, so no pooled connection stays checked out.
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
        /// With mode 1, sets recordId to '1' on the single row whose compteur equals id. Any other
        /// mode, for example 0, clears recordId to '0' on every row and ignores id. This lets a
        /// caller reset all flags with a non-1 mode and then mark rows one at a time with mode 1.
        /// </summary>
        public void TVTMediasDatabase2SetFlagSQL(int mode, int id)
        {
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "";
                    if (mode==1)
                    {
                        // If no row has that compteur the update touches nothing and raises no
                        // error.
                        myQuery = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='1' WHERE MediasDatabases2.compteur=" + id.ToString() + ";";
                    }
                    else
                    {
                        // There is no WHERE clause, so this resets the flag on the whole table.
                        myQuery = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='0';";
                    }
                    SqlCommand cmd = new SqlCommand(myQuery);
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTMediasDatabase2SetFlagSQL error=" + ex.Message);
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
        }
        /// <summary>
        /// Returns every value stored in UniqueIDs as a list of ints and never returns null. If the
        /// query or a read fails, the list holds whatever rows were read before the exception,
        /// possibly none, and error carries the message.
        /// </summary>
        public List<int> getUniqueIdsSQL()
        {
            List<int> mylist = new List<int>();
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionStringRead);

                if (conn != null)
                {
                    conn.Open();

                    // Reads from the read-side connection string, unlike createUniqueID1SQL, which
                    // writes through myConnectionString.
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM UniqueIDs;");

                    myCommand.Connection = conn;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // Ordinal 1 is the second column of SELECT *, so this depends on the
                        // table's column order. A NULL there makes GetInt32 throw, which ends the
                        // loop and lands in the catch below with a partial list.
                        int id = reader.GetInt32(1);

                        mylist.Add(id);
                    }
                    // These calls are reached only when reading completes. On an exception the
                    // reader is left for the connection close in finally.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getUniqueIdsSQL exception:" + error);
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
            return mylist;
        }
        /// <summary>
        /// Picks a random six-digit value not yet present in UniqueIDs, inserts it for userId
        /// through createUniqueID1SQL and returns it. Random.Next excludes its upper bound, so
        /// values run from 100000 to 999998. For example, with existing ids {123456}, a first draw
        /// of 123456 is rejected and a second draw of 654321 is inserted and returned.
        /// </summary>
        public int createUniqueIDSQL(int userId)
        {
            Random rand = new Random();
            // If this read fails it yields an empty list, so the first draw is accepted without
            // any comparison.
            List<int> ids = getUniqueIdsSQL();
            int val = 0;
            try
            {
                // With no existing ids a single draw is enough; the loop below would do the same
                // after one pass.
                if (ids == null || ids.Count == 0)
                {
                    val = rand.Next(100000, 999999);
                }
                else
                {
                    // Each retry scans the whole list with Contains, so the cost grows with the
                    // table size and with how full the six-digit range is.
                    do
                    {
                        val = rand.Next(100000, 999999);
                    } while (ids.Contains(val));
                }
                // createUniqueID1SQL catches and logs its own errors, so val is returned even when
                // the insert did not happen.
                createUniqueID1SQL(val, userId);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("createUniqueIDSQL exception:" + error);
            }
            return val;
        }
        /// <summary>
        /// Inserts one (uniqueId, userId) row exactly as given. The check against existing values
        /// is done only in createUniqueIDSQL, not here.
        /// </summary>
        public void createUniqueID1SQL(int Id, int userId)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "INSERT INTO UniqueIDs([uniqueId],[userId]) VALUES (";
                    SqlCommand cmd;
                    myQuery += "'" + Id + "',";
                    myQuery += "'" + userId + "');";

                    cmd = new SqlCommand(myQuery);
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("createUniqueID1SQL error=" + ex.Message);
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
        }
        /// <summary>
        /// Returns computers selected by mode. Mode 1 matches compteur to id, 2 matches PCName to
        /// name, 3 matches MAC to name, and 4 matches compteurEVW to id. Any other mode returns
        /// every row ordered by PCName. name is used only by modes 2 and 3 and id only by modes 1
        /// and 4, so getTVTComputersSQL(0, null, 0) lists all computers.
        /// </summary>
        public List<TVTComputer> getTVTComputersSQL(int id, string name, int mode)
        {
            List<TVTComputer> mylist = new List<TVTComputer>();
            SqlConnection conn = null;
            try
            {
                bool hasName = false;
                conn = new SqlConnection(myConnectionStringRead);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "";
                    switch (mode)
                    {
                        case 1:
                            myQuery = "SELECT * FROM Computers WHERE Computers.compteur=" + id.ToString() + ";";
                            break;
                        case 2:
                            myQuery = "SELECT * FROM Computers WHERE Computers.PCName=@name;";
                            // hasName records that the query text contains @name, so the parameter
                            // is added only when the statement references it.
                            hasName = true;
                            break;
                        case 3:
                            myQuery = "SELECT * FROM Computers WHERE Computers.MAC=@name;";
                            hasName = true;
                            break;
                        case 4:
                            myQuery = "SELECT * FROM Computers WHERE Computers.compteurEVW=" + id.ToString() + ";";
                            break;
                        default:
                            myQuery = "SELECT * FROM Computers ORDER BY Computers.PCName;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);

                    myCommand.Connection = conn;
                    if (hasName)
                    {
                        // A null name is sent as an empty string, because SqlClient treats a
                        // parameter whose Value is null as not supplied. A null name therefore
                        // matches rows with an empty PCName or MAC.
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = name ?? "";
                    }
                    SqlDataReader reader = myCommand.ExecuteReader();
                    // Columns are read by ordinal 0 to 19, so the Computers column order must
                    // match this mapping. Each read is guarded by IsDBNull, so a NULL column
                    // leaves the property at whatever value new TVTComputer() gives it.
                    while (reader.Read())
                    {
                        TVTComputer myUser = new TVTComputer();
                        if (!reader.IsDBNull(0))
                        {
                            myUser.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            myUser.company_ID = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            myUser.PCName = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            myUser.type = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            myUser.machineCode = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            myUser.MAC = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            myUser.Level = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            myUser.Param1 = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            myUser.Param2 = reader.GetString(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            myUser.Param3 = reader.GetString(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            myUser.Param4 = reader.GetString(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            myUser.Param5 = reader.GetString(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            // GetDateTime requires the column to hold a SQL date type; a different
                            // type throws and stops the loop, returning the rows read so far.
                            myUser.lastModified = reader.GetDateTime(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            myUser.compteurEVW = reader.GetInt32(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            myUser.dateCommande = reader.GetDateTime(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            myUser.dateFinGarantie = reader.GetDateTime(15);
                        }
                        if (!reader.IsDBNull(16))
                        {
                            myUser.numeroSerie = reader.GetString(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            myUser.numeroCommande = reader.GetString(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            myUser.site = reader.GetString(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            myUser.state = reader.GetInt32(19);
                        }

                        mylist.Add(myUser);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is logged without a method prefix, unlike most other catch blocks
                // here.
                error = ex.Message;
                AjouteDebugSQL(error);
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
            return mylist;
        }
        /// <summary>
        /// A compteur of 0 means the computer is not stored yet, so it is inserted under its own
        /// company_ID. TVTComputerdAddSQL writes the new identity back into compteur, so a later
        /// call with the same object takes the update path. A null user throws here, outside any
        /// catch.
        /// </summary>
        public void updateOrCreateTVTComputersSQL(TVTComputer user)
        {
            if (user.compteur != 0)
            {
              TVTComputerUpdateSQL(user);
            }
            else
            {
              TVTComputerdAddSQL(user, user.company_ID);
            }
        }
        /// <summary>
        /// Rewrites the row whose Compteur equals user.compteur with every field of user except
        /// compteur and company_ID, which stay unchanged. lastModified is set to this machine's
        /// DateTime.Now rather than user.lastModified. If no row matches, nothing changes and no
        /// error is raised.
        /// </summary>
        public void TVTComputerUpdateSQL(TVTComputer user)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string mySetter = "UPDATE Computers SET Computers.[PCName]=@name";
                    // Integer fields are concatenated as quoted literals; every string and date
                    // field goes through a named parameter instead.
                    mySetter += ",Computers.[type]='" + user.type.ToString() + "'";
                    mySetter += ",Computers.[machineCode]=@machineCode";
                    mySetter += ",Computers.[MAC]=@MAC";
                    mySetter += ",Computers.[Level]='" + user.Level.ToString() + "'";
                    mySetter += ",Computers.[state]='" + user.state.ToString() + "'";
                    mySetter += ",Computers.[lastModified]=@maDate";
                    mySetter += ",Computers.[compteurEVW]='" + user.compteurEVW.ToString() + "'";
                    mySetter += ",Computers.[dateCommande]=@maDate1";
                    mySetter += ",Computers.[dateFinGarantie]=@maDate2";
                    mySetter += ",Computers.[numeroSerie]=@numeroSerie";
                    mySetter += ",Computers.[numeroCommande]=@numeroCommande";
                    mySetter += ",Computers.[site]=@site";
                    mySetter += ",Computers.[Param1]=@Param1";
                    mySetter += ",Computers.[Param2]=@Param2";
                    mySetter += ",Computers.[Param3]=@Param3";
                    mySetter += ",Computers.[Param4]=@Param4";
                    mySetter += ",Computers.[Param5]=@Param5";
                    mySetter += " WHERE ((Computers.Compteur)=" + user.compteur.ToString() + ");";


                    SqlCommand myCommand = new SqlCommand(mySetter);
                    // Each string property must be non-null. SqlClient rejects a parameter whose
                    // Value is null rather than DBNull.Value, and the resulting exception ends in
                    // error without updating the row.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.PCName;
                    myCommand.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = user.machineCode;
                    myCommand.Parameters.Add("@MAC", SqlDbType.NVarChar, 255).Value = user.MAC;

                    // Both @maDate parameters carry the local time at the moment the command is
                    // built.
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    // SqlDbType.DateTime accepts only dates from the year 1753 onward, so an unset
                    // DateTime, year 1, makes the update fail and sets error.
                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.dateCommande;
                    myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = user.dateFinGarantie;
                    myCommand.Parameters.Add("@numeroSerie", SqlDbType.NVarChar, 255).Value = user.numeroSerie;
                    myCommand.Parameters.Add("@numeroCommande", SqlDbType.NVarChar, 255).Value = user.numeroCommande;
                    myCommand.Parameters.Add("@site", SqlDbType.NVarChar, 255).Value = user.site;
                    // The five free-form Param fields are declared with size 4000, while name,
                    // code, MAC, serial, order number and site use 255.
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = conn;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVTComputerUpdateSQL: error:" + error);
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
        }
        /// <summary>
        /// Deletes the Computers row whose compteur equals id; dirType takes no part in the
        /// statement. An unknown id deletes nothing. On failure only error is set and nothing is
        /// logged.
        /// </summary>
        public void TVTComputerDeleteSQL(int id, int dirType)
        {
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string mySetter;
                    SqlCommand myCommand;


                    mySetter = "DELETE FROM Computers WHERE (((Computers.compteur)=" + id.ToString() + "));";
                    myCommand = new SqlCommand(mySetter);


                    myCommand.Connection = conn;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
        }
        /// <summary>
        /// Inserts user as a new Computers row under the company_ID argument rather than
        /// user.company_ID, then stores the generated key in user.compteur. lastModified is stamped
        /// with DateTime.Now. The null-string and 1753 date rules of TVTComputerUpdateSQL apply to
        /// the same fields here.
        /// </summary>
        public void TVTComputerdAddSQL(TVTComputer user, int company_ID)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "INSERT INTO Computers([company_ID],[PCName],[type],[machineCode],[MAC],[Level],[state],[lastModified],[compteurEVW],[dateCommande],[dateFinGarantie],[numeroSerie],[numeroCommande],[site],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // company_ID, type, Level, state and compteurEVW are concatenated as quoted
                    // literals; the remaining fields use the parameters added below.
                    myQuery += "'" + company_ID + "',";
                    myQuery += "@name,";
                    myQuery += "'" + user.type + "',";
                    myQuery += "@machineCode,";
                    myQuery += "@MAC,";
                    myQuery += "'" + user.Level + "',";
                    myQuery += "'" + user.state + "',";
                    myQuery += "@maDate,";
                    myQuery += "'" + user.compteurEVW.ToString() + "',";
                    myQuery += "@maDate1,";
                    myQuery += "@maDate2,";
                    myQuery += "@numeroSerie,";
                    myQuery += "@numeroCommande,";
                    myQuery += "@site,";
                    myQuery += "@Param1,";
                    myQuery += "@Param2,";
                    myQuery += "@Param3,";
                    myQuery += "@Param4,";
                    myQuery += "@Param5);";

                    SqlCommand cmd = new SqlCommand(myQuery);
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.PCName;
                    cmd.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = user.machineCode;
                    cmd.Parameters.Add("@MAC", SqlDbType.NVarChar, 255).Value = user.MAC;
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                    cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = user.dateCommande;
                    cmd.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = user.dateFinGarantie;
                    cmd.Parameters.Add("@numeroSerie", SqlDbType.NVarChar, 255).Value = user.numeroSerie;
                    cmd.Parameters.Add("@numeroCommande", SqlDbType.NVarChar, 255).Value = user.numeroCommande;
                    cmd.Parameters.Add("@site", SqlDbType.NVarChar, 255).Value = user.site;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                    // @@Identity is read on the same still-open connection right after the insert,
                    // because it is scoped to the session. Run after the connection closed, it
                    // would not return this row's key. If the insert throws, this step is skipped
                    // and compteur keeps its previous value.
                    myQuery = "Select @@Identity";
                    cmd.CommandText = myQuery;
                    // @@Identity comes back as a numeric(38,0) value, which Convert.ToInt32
                    // narrows to the int key.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
        }
        /// <summary>
        /// Inserts one SendState3 row from user and writes the generated key back into
        /// user.compteur. error is cleared first, so an empty error after the call means no
        /// exception occurred. Failures are not passed to AjouteDebugSQL.
        /// </summary>
        public void insertSendState3SQL(SendState3Elt user)
        {
            error = "";
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "INSERT INTO SendState3([deviceId],[eventDate],[deviceName],[deviceVersion],[scheduleLevelId],[scheduleLevelName],[scheduleDate],[scheduleName],[eltName],[eltSince]) VALUES (";
                    // deviceId, scheduleLevelId and eltSince are embedded through ToString as
                    // quoted literals; the names and both dates travel as parameters.
                    myQuery += "'" + user.deviceId.ToString() + "',";
                    myQuery += "@eventDate,";
                    myQuery += "@deviceName,";
                    myQuery += "@deviceVersion,";
                    myQuery += "'" + user.scheduleLevelId.ToString() + "',";
                    myQuery += "@scheduleLevelName,";
                    myQuery += "@scheduleDate,";
                    myQuery += "@scheduleName,";
                    myQuery += "@eltName,";
                    myQuery += "'" + user.eltSince.ToString() + "');";

                    SqlCommand cmd = new SqlCommand(myQuery);
                    cmd.Parameters.Add("@deviceName", SqlDbType.NVarChar, 512).Value = user.deviceName;
                    // deviceVersion is declared with size 20, while the other text parameters use
                    // 512.
                    cmd.Parameters.Add("@deviceVersion", SqlDbType.NVarChar, 20).Value = user.deviceVersion;
                    cmd.Parameters.Add("@scheduleLevelName", SqlDbType.NVarChar, 512).Value = user.scheduleLevelName;
                    cmd.Parameters.Add("@scheduleName", SqlDbType.NVarChar, 512).Value = user.scheduleName;
                    cmd.Parameters.Add("@eltName", SqlDbType.NVarChar, 512).Value = user.eltName;
                    cmd.Parameters.Add("@scheduleDate", SqlDbType.DateTime).Value = user.scheduleDate;
                    // eventDate and scheduleDate are subject to the SQL DateTime lower bound of
                    // the year 1753, like the Computers dates.
                    cmd.Parameters.Add("@eventDate", SqlDbType.DateTime).Value = user.eventDate;
                    cmd.Connection = conn;
                    cmd.ExecuteNonQuery();
                    myQuery = "Select @@Identity";
                    cmd.CommandText = myQuery;
                    // Same session-scoped identity read as in TVTComputerdAddSQL, so it must stay
                    // on this connection and follow the insert directly.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
        }
        /// <summary>
        /// Returns room events selected by mode. Mode 0 matches compteur to id, 1 matches roomId to
        /// id, 2 matches eventId to the eventId argument, and 3 matches bookingId to id. There is
        /// no default branch, so any other mode leaves the command text empty. ExecuteReader then
        /// throws, the message is logged and an empty list is returned.
        /// </summary>
        public List<TVTRoomEventBDD> getTVTRoomEventsSQL(int id, string eventId, int mode)
        {
            List<TVTRoomEventBDD> mylist = new List<TVTRoomEventBDD>();
            SqlConnection conn = null;
            try
            {
                bool itsString = false;
                conn = new SqlConnection(myConnectionStringRead);

                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "";
                    switch (mode)
                    {
                        case 0:
                            myQuery = "SELECT * FROM RoomEvents WHERE RoomEvents.compteur=" + id.ToString() + ";";
                            break;
                        case 1:
                            myQuery = "SELECT * FROM RoomEvents WHERE RoomEvents.roomId=" + id.ToString() + ";";
                            break;
                        case 2:
                            // Only this mode references @eventId, so a null eventId here makes the
                            // command fail as an unsupplied parameter and yields an empty list.
                            myQuery = "SELECT * FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                            itsString = true;
                            break;
                        case 3:
                            myQuery = "SELECT * FROM RoomEvents WHERE RoomEvents.bookingId=" + id.ToString() + ";";
                            itsString = true;
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = conn;
                    if (itsString)
                    {
                        myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar, 4000).Value = eventId;
                    }
                    SqlDataReader reader = myCommand.ExecuteReader();
                    // Columns are read by ordinal 0 to 20, so the RoomEvents column order must
                    // match this mapping. NULL columns leave the property at the default given by
                    // new TVTRoomEventBDD().
                    while (reader.Read())
                    {
                        TVTRoomEventBDD myState = new TVTRoomEventBDD();
                        if (!reader.IsDBNull(0))
                        {
                            myState.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            myState.roomId = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            myState.eventId = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            myState.status = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            myState.author = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            myState.authorId = reader.GetInt32(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            myState.StartDate = reader.GetDateTime(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            myState.EndDate = reader.GetDateTime(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            myState.CreatedDate = reader.GetDateTime(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            myState.lastModifiedDate = reader.GetDateTime(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            myState.lastModifiedBy = reader.GetString(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            myState.lastModifiedId = reader.GetInt32(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            myState.Param1 = reader.GetString(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            myState.Param2 = reader.GetString(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            myState.Param3 = reader.GetString(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            myState.Param4 = reader.GetString(15);
                        }
                        if (!reader.IsDBNull(16))
                        {
                            myState.Param5 = reader.GetString(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            myState.bookingId = reader.GetInt32(17);
                        }
                        if (!reader.IsDBNull(18))
                        {
                            myState.siteId = reader.GetInt32(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            myState.siteName = reader.GetString(19);
                        }
                        if (!reader.IsDBNull(20))
                        {
                            myState.roomName = reader.GetString(20);
                        }


                        // Rows are appended in the order the server returns them; none of these
                        // queries has an ORDER BY.
                        mylist.Add(myState);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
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
            return mylist;
        }
        /// <summary>
        /// Stores user as a RoomEvents row. A nonzero compteur goes straight to
        /// TVTRoomEventUpdateSQL. With compteur 0 the row is first looked up by eventId, so
        /// re-sending an event that was already stored under the same eventId updates that row
        /// instead of adding a second one.
        /// </summary>
        public void updateOrCreateTVTRoomEventsSQL(TVTRoomEventBDD user)
        {
            AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL " + user.title + " compteur=" + user.compteur.ToString());
            if (user.compteur != 0)
            {
                TVTRoomEventUpdateSQL(user);
            }
            else
            {
                // The mode 2 lookup ignores the id argument. If it fails, it returns an empty list
                // and control falls through to the add branch.
                List<TVTRoomEventBDD> allInfos = getTVTRoomEventsSQL(0, user.eventId, 2);

                if (allInfos != null && allInfos.Count > 0)
                {
                    AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL found");
                    // Only the first match is used. With several rows sharing this eventId, which
                    // one is first depends on the server, since the lookup has no ORDER BY.
                    user.compteur = allInfos[0].compteur;
                    TVTRoomEventUpdateSQL(user);
                }
                else
                {
                    AjouteDebugSQL("updateOrCreateTVTRoomEventsSQL not found");
                    // Reached when no stored row has this eventId; user.compteur is still 0 at
                    // this point.
                    TVTRoomEventAddSQL(user);
                }
            }
        }
    }
}
