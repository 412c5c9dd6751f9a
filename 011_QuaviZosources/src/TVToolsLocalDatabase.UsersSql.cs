/*
 * Reads and writes rows of the SQL Server users table, plus one insert into Companies, using
 * ADO.NET and mapping each users row to a TVTUser. Each method that opens its own connection uses
 * myConnectionString for writes and myConnectionStringRead for reads, then closes and disposes it
 * in finally. In those methods, exceptions are caught rather than thrown: the message goes into
 * the shared error field, most also log it through AjouteDebugSQL, and the method returns null,
 * the list built so far, or nothing. Every read selects all columns and passes each row to
 * getTVTUserSQLOne, which reads by fixed column position, so the users table's column order must
 * match its indexes. The update and insert write TVTUser.Password into param3 and recompute
 * NameForSearch from Name with getNameForSearch.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Data;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one Companies row with the given name and password as NVarChar parameters. The
        /// outcome is reported only through the error field, so a caller must check error to know
        /// whether the insert failed.
        /// </summary>
        public void CompaniesAddNewCompanySQL(string name, string password)
        {

            // The connection is built before the try, so an exception from the constructor itself
            // reaches the caller instead of being stored in error.
            SqlConnection myConnection = new SqlConnection(myConnectionString);

            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "INSERT INTO Companies([Name],[password]) VALUES (";
                    Query += "@Name,";
                    Query += "@password);";
                    // A parameter whose Value is null is not sent at all, and the command fails
                    // with a missing-parameter error, so null name and password become empty
                    // strings first.
                    if (name == null)
                    {
                        name = "";
                    }
                    if (password == null)
                    {
                        password = "";
                    }
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar).Value = password;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception myException)
            {
                // Only the message is kept and nothing is logged here; the row is either fully
                // inserted or not inserted.
                error = myException.Message;
                return;
            }
            finally
            {
                // Runs on success and on failure. It closes only an open connection but always
                // disposes it, because a failed Open leaves the state Closed.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Builds a TVTUser from the reader's current row, so the caller must already have called
        /// Read and got true. Columns are read by position (0 to 43), and a NULL column leaves the
        /// matching field at the TVTUser default. A column whose type differs from the getter used
        /// makes GetInt32 or GetString throw, and this method does not catch it. There is no
        /// connection handling here; the reader's owner keeps the connection open.
        /// </summary>
        public TVTUser getTVTUserSQLOne(System.Data.SqlClient.SqlDataReader myReader, bool import)
        {
            TVTUser myUser = new TVTUser();
            if (!myReader.IsDBNull(0))
            {
                myUser.Compteur = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                myUser.Name = myReader.GetString(1);
            }
            // The import flag chooses the Password source. With import true, column 2 is used and
            // column 24 is skipped; with import false, column 2 is skipped and column 24 is used.
            // Every caller in this file except getTVTUserListSQL passes false.
            if (import && !myReader.IsDBNull(2))
            {
                myUser.Password = myReader.GetString(2);
            }
            if (!myReader.IsDBNull(3))
            {
                myUser.Groupe = myReader.GetInt32(3);
            }
            if (!myReader.IsDBNull(4))
            {
                myUser.email = myReader.GetString(4);
            }
            if (!myReader.IsDBNull(5))
            {
                myUser.info = myReader.GetString(5);
            }
            if (!myReader.IsDBNull(6))
            {
                myUser.company_ID = myReader.GetInt32(6);
            }
            if (!myReader.IsDBNull(7))
            {
                myUser.startingLevel = myReader.GetInt32(7);
            }
            if (!myReader.IsDBNull(8))
            {
                myUser.rightString = myReader.GetString(8);
            }
            if (!myReader.IsDBNull(9))
            {
                myUser.startingLevelDesigns = myReader.GetInt32(9);
            }
            if (!myReader.IsDBNull(10))
            {
                myUser.startingLevelVideos = myReader.GetInt32(10);
            }
            if (!myReader.IsDBNull(11))
            {
                myUser.startingLevelGroups = myReader.GetInt32(11);
            }
            if (!myReader.IsDBNull(12))
            {
                myUser.startingLevelTemplates = myReader.GetInt32(12);
            }
            if (!myReader.IsDBNull(13))
            {
                myUser.flag = myReader.GetInt32(13);
            }
            if (!myReader.IsDBNull(14))
            {
                myUser.startingLevelTemplates1 = myReader.GetString(14);
            }
            if (!myReader.IsDBNull(15))
            {
                myUser.Admin = myReader.GetInt32(15);
            }
            if (!myReader.IsDBNull(16))
            {
                myUser.referencedUser = myReader.GetInt32(16);
            }
            if (!myReader.IsDBNull(17))
            {
                myUser.startingLevelDatabase = myReader.GetInt32(17);
            }
            if (!myReader.IsDBNull(18))
            {
                myUser.startingLevelTemplates1b = myReader.GetInt32(18);
            }
            if (!myReader.IsDBNull(19))
            {
                myUser.dashboardNum = myReader.GetInt32(19);
            }
            if (!myReader.IsDBNull(20))
            {
                myUser.startingLevelDashboard = myReader.GetInt32(20);
            }
            if (!myReader.IsDBNull(21))
            {
                myUser.startingLevelMessage = myReader.GetInt32(21);
            }
            if (!myReader.IsDBNull(22))
            {
                myUser.param1 = myReader.GetString(22);
            }
            if (!myReader.IsDBNull(23))
            {
                myUser.param2 = myReader.GetString(23);
            }
            // Column 24 is read between the param2 (23) and param4 (25) columns, and the update
            // and insert write Password into param3. For example, with import false and column 24
            // = "abc", Password becomes "abc" whatever column 2 holds.
            if (!import && !myReader.IsDBNull(24))
            {
                myUser.Password = myReader.GetString(24);
            }
            if (!myReader.IsDBNull(25))
            {
                myUser.param4 = myReader.GetString(25);
            }
            if (!myReader.IsDBNull(26))
            {
                myUser.param5 = myReader.GetString(26);
            }
            if (!myReader.IsDBNull(27))
            {
                myUser.headLevelDesigns = myReader.GetInt32(27);
            }
            if (!myReader.IsDBNull(28))
            {
                myUser.headLevelVideos = myReader.GetInt32(28);
            }
            if (!myReader.IsDBNull(29))
            {
                myUser.headLevelTemplates = myReader.GetInt32(29);
            }
            if (!myReader.IsDBNull(30))
            {
                myUser.headLevelDatabase = myReader.GetInt32(30);
            }
            if (!myReader.IsDBNull(31))
            {
                myUser.headLevelTemplates1b = myReader.GetInt32(31);
            }
            if (!myReader.IsDBNull(32))
            {
                myUser.headLevel = myReader.GetInt32(32);
            }
            if (!myReader.IsDBNull(33))
            {
                myUser.bookingConfigurationNum = myReader.GetInt32(33);
            }
            if (!myReader.IsDBNull(34))
            {
                myUser.startingLevelCommands = myReader.GetInt32(34);
            }
            if (!myReader.IsDBNull(35))
            {
                myUser.startingLevelMD = myReader.GetInt32(35);
            }
            if (!myReader.IsDBNull(36))
            {
                myUser.param6 = myReader.GetString(36);
            }
            if (!myReader.IsDBNull(37))
            {
                myUser.param7 = myReader.GetString(37);
            }
            if (!myReader.IsDBNull(38))
            {
                myUser.param8 = myReader.GetString(38);
            }
            if (!myReader.IsDBNull(39))
            {
                myUser.userType = myReader.GetInt32(39);
            }
            if (!myReader.IsDBNull(40))
            {
                myUser.var1 = myReader.GetInt32(40);
            }
            if (!myReader.IsDBNull(41))
            {
                myUser.var2 = myReader.GetInt32(41);
            }
            if (!myReader.IsDBNull(42))
            {
                myUser.nameForSearch = myReader.GetString(42);
            }
            // Column 43 replaces Name only when it is neither NULL nor empty. For example, Name
            // "jdoe" with column 43 NULL stays "jdoe", while column 43 "Jane Doe" makes Name "Jane
            // Doe".
            string fullName = "";
            if (!myReader.IsDBNull(43))
            {
                fullName = myReader.GetString(43);
            }
            if (fullName != "" && fullName != null)
            {
                myUser.Name = fullName;
            }
            // Loads the rights object from rightString after all fields are set. If column 8 was
            // NULL, it receives whatever default TVTUser gives rightString.
            myUser.R.chargeRights(myUser.rightString);
            return myUser;
        }


        /// <summary>
        /// Returns the users of one company ordered by name. The type argument picks the filter: 1
        /// adds Admin = id, 2 adds a full-text CONTAINS over Name, email and NameForSearch, and any
        /// other value applies no extra filter. The company_ID and id integers are written into the
        /// SQL text as numbers. On error the method returns the users read so far, possibly none.
        /// </summary>
        public List<TVTUser> getTVTUserListSQL(int company_ID, bool import, int id = 0, int type = 0, String nameForSearch = "")
        {
            List<TVTUser> myUserList = new List<TVTUser>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID.ToString() + ") ORDER BY users.name;";
                    switch (type)
                    {
                        case 1:
                            Query = "SELECT * FROM users WHERE (((users.company_ID)=" + company_ID.ToString() + ") AND ((users.Admin)=" + id.ToString() + ")) ORDER BY users.name;";
                            break;
                        case 2:
                            // CONTAINS needs a SQL Server full-text index covering these columns;
                            // without one, the query fails and the catch returns an empty list.
                            Query = "SELECT * FROM users WHERE (((users.company_ID)=" + company_ID.ToString() + ") AND Contains((Name, email, NameForSearch),@nameForSearch)) ORDER BY users.name;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Connection = myConnection;
                    if (type == 2)
                    {
                        // Only the type 2 query has a placeholder, so the parameter is added only
                        // then. The text is wrapped as a quoted prefix term; for example, "mar"
                        // becomes "mar*" in quotes, which matches words starting with mar in any
                        // of the three columns.
                        myCommand.Parameters.Add("@nameForSearch", SqlDbType.NVarChar).Value = "\"" + nameForSearch + "*\"";
                    }
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // The import flag is passed through unchanged, so it decides which column
                        // fills Password for every row.
                        TVTUser myUser = getTVTUserSQLOne(myReader, import);
                        myUserList.Add(myUser);
                    }
                    // The reader is closed inside the try, before finally closes the connection.
                    // If the loop throws, the reader is left for the connection's Close and
                    // Dispose to end.
                    myReader.Close();
                    myReader.Dispose();
                }
                return myUserList;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL(error);
                return myUserList;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up a user by the Name column, even though the argument is called email. It returns
        /// the first matching row, or null both when nothing matches and on error, so a caller has
        /// to check error to tell the two apart.
        /// </summary>
        public TVTUser getTVTUserFromNameSQL(string email)
        {
            SqlConnection myConnection = null;
            TVTUser cuser = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "SELECT * FROM users WHERE (users.Name=@email);";
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Connection = myConnection;
                    // With Size 50, an input value longer than 50 characters is cut to 50 before
                    // it is sent, so the comparison uses only the first 50 characters.
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = email;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        cuser = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return cuser;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL(error);
                return null;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Finds one user, with mode choosing the query. Mode 0 matches email and mode 1 matches
        /// Name, both only for userType 0 or NULL. Mode 2 matches email and Admin = admin. Mode 3
        /// matches email with userType 1. Only the first matching row is returned, and null is
        /// returned on no match or error.
        /// </summary>
        public TVTUser getTVTUserSQL(string email, int mode = 0, int admin = 0)
        {
            SqlConnection myConnection = null;
            TVTUser cuser = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "";
                    switch (mode)
                    {
                        case 0:
                            Query = "SELECT * FROM users WHERE users.email=@email AND (users.userType=0 OR users.userType IS NULL);";
                            break;
                        case 1:
                            Query = "SELECT * FROM users WHERE users.Name=@email AND (users.userType=0 OR users.userType IS NULL);";
                            break;
                        case 2:
                            Query = "SELECT * FROM users WHERE (users.email=@email AND users.Admin=" + admin.ToString() + ");";
                            break;
                        case 3:
                            Query = "SELECT * FROM users WHERE users.email=@email AND users.userType=1;";
                            break;
                        // For any other mode, Query stays empty and ExecuteReader throws because
                        // the command text is not set. The catch turns that into a null result
                        // with error filled.
                        default:
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Connection = myConnection;
                    // Every mode's query uses @email, so the parameter is always added. In mode 1
                    // it is compared against Name.
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = email;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        cuser = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return cuser;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL(error);
                return null;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Fetches the user whose Compteur equals id, returning null when none exists or on error.
        /// The integer is written into the SQL text directly.
        /// </summary>
        public TVTUser getTVTUserFromIdSQL(int id)
        {
            SqlConnection myConnection = null;
            TVTUser myUser = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "SELECT * FROM users WHERE (users.Compteur=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        myUser = getTVTUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return myUser;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL(error);
                return null;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Overwrites the editable columns of the users row whose Compteur equals user.Compteur;
        /// company_ID is not touched. If no row matches, ExecuteNonQuery changes nothing, and its
        /// count is ignored, so no error is recorded.
        /// </summary>
        public void TVTUserUpdateSQL(TVTUser user)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "UPDATE users SET users.[Name]=@Name,users.[param1]=@param1,users.[param2]=@param2,users.[param3]=@param3,users.[param4]=@param4,users.[param5]=@param5,users.[param6]=@param6,users.[param7]=@param7,users.[param8]=@param8,";
                    // Integer fields are written as quoted literals such as '5', which SQL Server
                    // converts to the column type. String fields go through parameters further
                    // down.
                    Query += "users.[Groupe]='" + user.Groupe.ToString() + "',";
                    Query += "users.[email]=@email,";
                    Query += "users.[info]=@info,";
                    Query += "users.[flag]='" + user.flag.ToString() + "',";
                    Query += "users.[startingLevel]='" + user.startingLevel.ToString() + "',";
                    Query += "users.[rightString]=@rightString,";
                    Query += "users.[startingLevelDesigns]='" + user.startingLevelDesigns.ToString() + "',";
                    Query += "users.[startingLevelCommands]='" + user.startingLevelCommands.ToString() + "',";
                    Query += "users.[startingLevelVideos]='" + user.startingLevelVideos.ToString() + "',";
                    Query += "users.[startingLevelGroups]='" + user.startingLevelGroups.ToString() + "',";
                    Query += "users.[startingLevelDashboard]='" + user.startingLevelDashboard.ToString() + "',";
                    Query += "users.[startingLevelMessage]='" + user.startingLevelMessage.ToString() + "',";
                    Query += "users.[startingLevelTemplates]='" + user.startingLevelTemplates.ToString() + "',";
                    Query += "users.[startingLevelDatabase]='" + user.startingLevelDatabase.ToString() + "',";
                    Query += "users.[startingLevelMD]='" + user.startingLevelMD.ToString() + "',";
                    Query += "users.[startingLevelTemplates1]=@startingLevelTemplates1,";
                    Query += "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b.ToString() + "',";
                    Query += "users.[Admin]='" + user.Admin.ToString() + "',";
                    Query += "users.[dashboardNum]='" + user.dashboardNum.ToString() + "',";
                    Query += "users.[referencedUser]='" + user.referencedUser.ToString() + "',";
                    Query += "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum.ToString() + "',";
                    Query += "users.[headLevelDesigns]='" + user.headLevelDesigns.ToString() + "',";
                    Query += "users.[headLevelVideos]='" + user.headLevelVideos.ToString() + "',";
                    Query += "users.[headLevelTemplates]='" + user.headLevelTemplates.ToString() + "',";
                    Query += "users.[headLevelDatabase]='" + user.headLevelDatabase.ToString() + "',";
                    Query += "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b.ToString() + "',";
                    Query += "users.[headLevel]='" + user.headLevel.ToString() + "',";
                    Query += "users.[userType]='" + user.userType.ToString() + "',";
                    Query += "users.[var1]='" + user.var1.ToString() + "',";
                    Query += "users.[var2]='" + user.var2.ToString() + "',";
                    Query += "users.[NameForSearch]=@NameForSearch,";
                    Query += "users.[fullName]=@fullName";
                    Query += " WHERE ((users.Compteur)=" + user.Compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    // Unlike email and info, these values are assigned as is. Each param field
                    // must therefore be non-null for the command to run, or the unsent parameter
                    // makes it fail into the catch.
                    myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1;
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                    // The password is stored in the param3 column; the read path maps a column
                    // back into Password according to the import flag.
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password;
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6;
                    myCommand.Parameters.Add("@param7", SqlDbType.NVarChar, 4000).Value = user.param7;
                    myCommand.Parameters.Add("@param8", SqlDbType.NVarChar, 4000).Value = user.param8;
                    // Null email and info are sent as DBNull, so those columns become NULL instead
                    // of making the command fail.
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = (object)user.email ?? DBNull.Value;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = (object)user.info ?? DBNull.Value;
                    // NameForSearch is always rebuilt from the current Name and logged, so the
                    // search column follows renames without the caller setting it.
                    string nameForSearch = getNameForSearch(user.Name, "");
                    AjouteDebugSQL("TVTUserUpdate: NameForSearch=" + nameForSearch);
                    myCommand.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = nameForSearch;
                    // fullName receives the same value as Name, so the two columns hold identical
                    // text after an update.
                    myCommand.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name;
                    // A null or empty rightString is stored as an empty string. Otherwise the
                    // parameter size is computed from the text length: "abc" has length 3, le
                    // becomes 4, and the size is 8, which is never smaller than the string and so
                    // never cuts it.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int le = user.rightString.Length;
                        le += 1;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, le * 2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                // The update runs as a single statement, so either every listed column changes or,
                // on failure, none do.
                return;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("TVTUserUpdate: error=" + error);
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a user and its rows in logs and logsStats, in that order, on a connection the
        /// caller has already opened. The three commands run separately with no transaction and no
        /// exception handling. If a later delete throws, earlier deletes stay done and the
        /// exception goes to the caller.
        /// </summary>
        public void TVTUserDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string Query = "DELETE FROM users WHERE (((users.Compteur)=" + id.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(Query);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            Query = "DELETE FROM logs WHERE (((logs.idUser)=" + id.ToString() + "));";
            myCommand = new SqlCommand(Query);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            Query = "DELETE FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + "));";
            myCommand = new SqlCommand(Query);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a write connection and hands it to TVTUserDelete1SQL. Any exception from the three
        /// deletes ends up only in error, without logging.
        /// </summary>
        public void TVTUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTUserDelete1SQL(ref myConnection, id);
                }
                return;
            }
            catch (Exception myException)
            {
                error = myException.Message;
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a new users row under the given company_ID, ignoring any company_ID held in
        /// user. Columns not listed, such as param1, param7 and param8, get the table's defaults.
        /// On success the generated key is written back into user.Compteur.
        /// </summary>
        public void TVTUserAddSQL(TVTUser user, int company_ID)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string Query = "INSERT INTO users([Name],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],";
                    Query += "[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],";
                    Query += "[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel],[param2],[param3],[param4],[param5],[param6],[userType],[var1],[var2],[NameForSearch],[fullName]) VALUES (";
                    Query += "@Name,";
                    Query += "'" + user.Groupe.ToString() + "',";
                    Query += "@email,";
                    Query += "@info,";
                    // The company comes from the argument, as a quoted numeric literal like the
                    // other integer fields.
                    Query += "'" + company_ID.ToString() + "',";
                    Query += "'" + user.flag.ToString() + "',";
                    Query += "'" + user.startingLevel.ToString() + "',";
                    Query += "@rightString,";
                    Query += "'" + user.startingLevelDesigns.ToString() + "',";
                    Query += "'" + user.startingLevelCommands.ToString() + "',";
                    Query += "'" + user.startingLevelVideos.ToString() + "',";
                    Query += "'" + user.startingLevelGroups.ToString() + "',";
                    Query += "'" + user.startingLevelDashboard.ToString() + "',";
                    Query += "'" + user.startingLevelMessage.ToString() + "',";
                    Query += "'" + user.startingLevelTemplates.ToString() + "',";
                    Query += "'" + user.startingLevelDatabase.ToString() + "',";
                    Query += "'" + user.startingLevelMD.ToString() + "',";
                    Query += "@startingLevelTemplates1,";
                    Query += "'" + user.startingLevelTemplates1b.ToString() + "',";

                    Query += "'" + user.Admin.ToString() + "',";
                    Query += "'" + user.dashboardNum.ToString() + "',";
                    Query += "'" + user.referencedUser.ToString() + "',";
                    Query += "'" + user.bookingConfigurationNum.ToString() + "',";
                    Query += "'" + user.headLevelDesigns.ToString() + "',";
                    Query += "'" + user.headLevelVideos.ToString() + "',";
                    Query += "'" + user.headLevelTemplates.ToString() + "',";
                    Query += "'" + user.headLevelDatabase.ToString() + "',";
                    Query += "'" + user.headLevelTemplates1b.ToString() + "',";
                    Query += "'" + user.headLevel.ToString() + "',";
                    Query += "@param2,";
                    Query += "@param3,";
                    Query += "@param4,";
                    Query += "@param5,";
                    Query += "@param6,";
                    Query += "'" + user.userType.ToString() + "',";
                    Query += "'" + user.var1.ToString() + "',";
                    Query += "'" + user.var2.ToString() + "',";
                    Query += "@NameForSearch,";
                    Query += "@fullName)";
                    // These replacements change the caller's TVTUser object, so after the call a
                    // null Name or Password reads back as an empty string.
                    if (user.Name == null)
                    {
                        user.Name = "";
                    }
                    if (user.Password == null)
                    {
                        user.Password = "";
                    }
                    SqlCommand myCommand = new SqlCommand(Query);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    // email and info are assigned without a DBNull fallback, so both must be
                    // non-null here or the command fails into the catch.
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password;
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6;
                    // NameForSearch is derived from Name after the null replacement above, so it
                    // is never computed from null.
                    myCommand.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = getNameForSearch(user.Name, "");
                    myCommand.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name;
                    // Sizes the rightString parameter the same way as the update: an empty string
                    // with size 50, or (length + 1) * 2 characters otherwise.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int le = user.rightString.Length;
                        le += 1;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, le * 2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity returns the last identity value created in this session. It
                    // therefore has to run on the same connection, after the insert and before the
                    // connection closes. Convert.ToInt32 turns the returned numeric value into the
                    // new Compteur.
                    Query = "Select @@Identity";
                    myCommand.CommandText = Query;
                    user.Compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception myException)
            {
                // The message is logged before it is stored in error. On failure user.Compteur
                // keeps its previous value, which is how a caller can tell no key was assigned.
                AjouteDebugSQL("TVTUserSQL error=:" + myException.Message);
                error = myException.Message;
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

    }
}
