/*
 * Reads and writes company and user rows in SQL Server through ADO.NET, with every public method
 * opening its own SqlConnection, running parameterized commands and closing the connection in a
 * finally block. Lookups use myConnectionStringRead, while inserts, updates and deletes use
 * myConnectionString. Failures are caught rather than thrown: the message goes into the shared
 * error field, and some methods also pass it to AjouteDebugSQL. Every user query selects all
 * columns and hands each row to getTELREVEXUserSQLOne, which maps fields by column position. The
 * helpers that take a connection by ref expect it already open and leave closing it to the caller.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes a company level in two phases, each on its own connection. First it counts every
        /// row in Companies, and if fewer than two were read it returns false without deleting
        /// anything. Otherwise it calls CompaniesLevelsDelete1SQL with mode 0 and returns true,
        /// even when that call throws, so callers must check error to detect a failed deletion.
        /// </summary>
        public bool CompaniesLevelsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int lines = 0;
            try
            {
                // The constructor is inside the try, so a bad connection string is swallowed like
                // any other failure in this phase and leaves lines at 0.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql2 = "SELECT * FROM Companies;";
                    SqlCommand cmd2 = new SqlCommand(sql2);
                    cmd2.Connection = myConnection;
                    // CommandBehavior.CloseConnection makes closing the reader also close the
                    // connection, which is why the finally block checks State before closing it
                    // again.
                    SqlDataReader myReader = cmd2.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    // Call Read before accessing data
                    while (myReader.Read())
                    {
                        // Only the row count matters here, so no columns are read. For example, a
                        // table with one company gives lines = 1 and the method returns false.
                        lines++;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd2.Dispose();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // If the count query failed partway through, lines holds however many rows were read
            // before the failure. The empty catch above leaves error unchanged in that case.
            if (lines < 2)
            {
                return false;
            }

            // A new connection is needed because the first one was disposed in the finally block
            // above.
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Mode 0 is fixed for this path. CompaniesLevelsClearSQL is the variant that
                    // lets the caller choose the mode.
                    CompaniesLevelsDelete1SQL(ref myConnection, id, 0);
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return true;
        }
        /// <summary>
        /// Runs CompaniesLevelsDelete1SQL with the caller's id and mode on a fresh write
        /// connection. Unlike CompaniesLevelsDeleteSQL it skips the two-company row check, and it
        /// reports failure only through error.
        /// </summary>
        public void CompaniesLevelsClearSQL(int id, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    CompaniesLevelsDelete1SQL(ref myConnection, id, mode);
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts one Companies row with the given name and master_companyID. It does not check
        /// that master refers to an existing company.
        /// </summary>
        public void CompaniesLevelsAddSubLevelSQL(int master, string name)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "INSERT INTO Companies([Name],[master_companyID]) VALUES (@Name,@master);";
                    // The log entry is written before the null check, so a null name appears as an
                    // empty string in the concatenation.
                    AjouteDebugSQL("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    if (name == null) name = "";
                    SqlCommand cmd = new SqlCommand(sql);

                    // Size -1 binds the parameter as nvarchar(max), so long names are not
                    // truncated on the client side.
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, -1).Value = name ?? "";
                    cmd.Parameters.Add("@master", SqlDbType.Int).Value = master;

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts a Companies row with a name and password, leaving other columns to their table
        /// defaults. The SqlConnection is built before the try, so an exception from parsing a
        /// malformed connection string leaves this method instead of landing in error.
        /// </summary>
        public void CompaniesAddNewCompanySQL(string name, string password)
        {
            SqlConnection myConnection = new SqlConnection(myConnectionString);

            try
            {
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "INSERT INTO Companies([Name],[password]) VALUES (";

                    sql = sql + "@Name,";
                    sql = sql + "@password);";

                    if (name == null)
                    {
                        name = "";
                    }
                    if (password == null)
                    {
                        password = "";
                    }
                    SqlCommand cmd = new SqlCommand(sql);
                    // No size is given, so ADO.NET infers the parameter length from each value. A
                    // null name or password is stored as an empty string, not NULL.
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name ?? "";
                    cmd.Parameters.Add("@password", SqlDbType.NVarChar).Value = password ?? "";
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Builds a TELREVEXUser from the row the reader currently points at, reading every field
        /// by ordinal. The reader must come from a SELECT * on users whose column order matches
        /// these indexes. Inserting or reordering a column in the table shifts every later index
        /// and can make GetInt32 or GetString throw on a type mismatch.
        /// </summary>
        public TELREVEXUser getTELREVEXUserSQLOne(SqlDataReader myReader, bool import)
        {
            TELREVEXUser user = new TELREVEXUser();

            // Each field is assigned only when its column is not NULL. A NULL column leaves the
            // TELREVEXUser default in place.
            if (!myReader.IsDBNull(0)) user.Compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);
            // The import flag chooses where Password comes from. With import true it is column 2.
            // With import false it is column 24, which is read between param2 (23) and param4
            // (25).
            if (import)
            {
                if (!myReader.IsDBNull(2)) user.Password = myReader.GetString(2);
            }
            if (!myReader.IsDBNull(3)) user.Groupe = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) user.email = myReader.GetString(4);
            if (!myReader.IsDBNull(5)) user.info = myReader.GetString(5);

            if (!myReader.IsDBNull(6)) user.company_ID = myReader.GetInt32(6);

            if (!myReader.IsDBNull(7)) user.startingLevel = myReader.GetInt32(7);
            if (!myReader.IsDBNull(8)) user.rightString = myReader.GetString(8);
            if (!myReader.IsDBNull(9)) user.startingLevelDesigns = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10)) user.startingLevelVideos = myReader.GetInt32(10);
            if (!myReader.IsDBNull(11)) user.startingLevelGroups = myReader.GetInt32(11);
            if (!myReader.IsDBNull(12)) user.startingLevelTemplates = myReader.GetInt32(12);
            if (!myReader.IsDBNull(13)) user.flag = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14)) user.startingLevelTemplates1 = myReader.GetString(14);
            if (!myReader.IsDBNull(15)) user.Admin = myReader.GetInt32(15);
            if (!myReader.IsDBNull(16)) user.referencedUser = myReader.GetInt32(16);

            if (!myReader.IsDBNull(17)) user.startingLevelDatabase = myReader.GetInt32(17);

            if (!myReader.IsDBNull(18)) user.startingLevelTemplates1b = myReader.GetInt32(18);
            if (!myReader.IsDBNull(19)) user.dashboardNum = myReader.GetInt32(19);
            if (!myReader.IsDBNull(20)) user.startingLevelDashboard = myReader.GetInt32(20);
            if (!myReader.IsDBNull(21)) user.startingLevelMessage = myReader.GetInt32(21);

            if (!myReader.IsDBNull(22)) user.param1 = myReader.GetString(22);
            if (!myReader.IsDBNull(23)) user.param2 = myReader.GetString(23);
            // TELREVEXUserUpdateSQL writes Password into param3, so this non-import path returns
            // the value that the update stores.
            if (!import)
            {
                if (!myReader.IsDBNull(24)) user.Password = myReader.GetString(24);
            }
            if (!myReader.IsDBNull(25)) user.param4 = myReader.GetString(25);
            if (!myReader.IsDBNull(26)) user.param5 = myReader.GetString(26);

            if (!myReader.IsDBNull(27)) user.headLevelDesigns = myReader.GetInt32(27);
            if (!myReader.IsDBNull(28)) user.headLevelVideos = myReader.GetInt32(28);
            if (!myReader.IsDBNull(29)) user.headLevelTemplates = myReader.GetInt32(29);
            if (!myReader.IsDBNull(30)) user.headLevelDatabase = myReader.GetInt32(30);
            if (!myReader.IsDBNull(31)) user.headLevelTemplates1b = myReader.GetInt32(31);
            if (!myReader.IsDBNull(32)) user.headLevel = myReader.GetInt32(32);
            if (!myReader.IsDBNull(33)) user.bookingConfigurationNum = myReader.GetInt32(33);
            if (!myReader.IsDBNull(34)) user.startingLevelCommands = myReader.GetInt32(34);
            if (!myReader.IsDBNull(35)) user.startingLevelMD = myReader.GetInt32(35);

            if (!myReader.IsDBNull(36)) user.param6 = myReader.GetString(36);
            if (!myReader.IsDBNull(37)) user.param7 = myReader.GetString(37);
            if (!myReader.IsDBNull(38)) user.param8 = myReader.GetString(38);

            if (!myReader.IsDBNull(39)) user.userType = myReader.GetInt32(39);
            if (!myReader.IsDBNull(40)) user.var1 = myReader.GetInt32(40);
            if (!myReader.IsDBNull(41)) user.var2 = myReader.GetInt32(41);
            if (!myReader.IsDBNull(42)) user.nameForSearch = myReader.GetString(42);

            // A non-empty fullName in column 43 replaces the Name read from column 1. For example,
            // Name "u1" with fullName "User One" gives user.Name = "User One", and an empty or
            // NULL fullName keeps "u1". Because TELREVEXUserUpdateSQL writes user.Name into both
            // Name and fullName, reading a user and then updating it stores this full name in Name
            // as well.
            string fullName="";
            if(!myReader.IsDBNull(43))fullName = myReader.GetString(43);
            if(fullName!="" && fullName != null)
            {
                user.Name = fullName;
            }

            if (!myReader.IsDBNull(44)) user.AIApiKey = myReader.GetString(44);

            // Runs after every column has been read, so user.R.chargeRights receives the
            // rightString from column 8, or the object's default if that column was NULL.
            user.R.chargeRights(user.rightString);

            return user;
        }
        /// <summary>
        /// Returns the users of one company, ordered by name, in one of three forms chosen by type.
        /// Type 1 also requires Admin to equal id. Type 2 runs a full-text CONTAINS search over
        /// Name, email and NameForSearch. Any other type, including the default 0, returns the
        /// whole company. On failure the list holds whatever rows were mapped before the exception,
        /// and the inputs are logged together with the error.
        /// </summary>
        public List<TELREVEXUser> getTELREVEXUserListSQL(int company_ID, bool import, int id = 0, int type = 0, string nameForSearch = "")
        {
            List<TELREVEXUser> users = new List<TELREVEXUser>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql2 = "SELECT * FROM users WHERE ((users.company_ID)=@company_ID) ORDER BY users.name;";
                    switch(type)
                    {
                        case 1:
                            sql2 = "SELECT * FROM users WHERE (((users.company_ID)=@company_ID) AND ((users.Admin)=@id)) ORDER BY users.name;";
                            break;
                        case 2:
                            // CONTAINS needs a SQL Server full-text index on these columns.
                            // Without one the query fails and an empty list is returned.
                            sql2 = "SELECT * FROM users WHERE (((users.company_ID)=@company_ID) AND Contains((Name, email, NameForSearch), @searchTerm)) ORDER BY users.name;";
                            break;
                    }

                    SqlCommand cmd2 = new SqlCommand(sql2);

                    cmd2.Connection = myConnection;
                    cmd2.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;
                    // Parameters are bound only for the type whose SQL uses them, so type 0 sends
                    // just @company_ID.
                    if (type == 1) cmd2.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    else if (type == 2)
                    {
                        // The term is wrapped as a quoted prefix search. For example,
                        // nameForSearch "ab" becomes "ab*" in double quotes, which matches words
                        // beginning with ab in any of the three columns.
                        cmd2.Parameters.Add("@searchTerm", System.Data.SqlDbType.NVarChar, 4000).Value = "\"" + nameForSearch + "*\"";
                    }
                    SqlDataReader myReader = cmd2.ExecuteReader();

                    // Call Read before accessing data
                    while (myReader.Read())
                    {
                        TELREVEXUser user = getTELREVEXUserSQLOne(myReader, import);
                        users.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getTELREVEXUserListSQL: id=" + id.ToString() + " type=" + type.ToString() + " nameForSearch=" + nameForSearch + " error = " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return users;
        }
        /// <summary>
        /// Despite its parameter name, this looks the user up by the Name column and ignores
        /// userType. It returns the first matching row mapped with import false, or null when
        /// nothing matches or the query fails.
        /// </summary>
        public TELREVEXUser getTELREVEXUserFromNameSQL(string email)
        {
            SqlConnection myConnection = null;
            TELREVEXUser user = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql2 = "SELECT * FROM users WHERE (users.Name=@email);";


                    SqlCommand cmd2 = new SqlCommand(sql2);
                    // With Size 50, values longer than 50 characters are cut to 50 before
                    // comparison, so a longer input can match a row holding only its first 50
                    // characters.
                    cmd2.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = email ?? "";
                    cmd2.Connection = myConnection;
                    SqlDataReader myReader = cmd2.ExecuteReader();

                    // Call Read before accessing data
                    if (myReader.Read())
                    {
                        user = getTELREVEXUserSQLOne(myReader, false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return user;
        }
        /// <summary>
        /// Finds one user, with mode selecting both the column that is matched and the allowed
        /// userType values. Mode 0 matches email for userType 0 or NULL. Mode 1 matches Name for
        /// userType 0, NULL or 15. Mode 2 matches email plus Admin = admin, for any userType. Mode
        /// 3 matches email for userType 1. It returns the first row read, or null.
        /// </summary>
        public TELREVEXUser getTELREVEXUserSQL(string email, int mode=0, int admin=0)
        {
            SqlConnection myConnection = null;
            TELREVEXUser user = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // For a mode outside 0–3, sql2 stays empty, so ExecuteReader throws. The catch
                    // then records the message and the method returns null.
                    string sql2 = "";
                    switch (mode)
                    {
                        case 0:
                            sql2 = "SELECT * FROM users WHERE users.email=@email AND (users.userType=0 OR users.userType IS NULL);";
                            break;
                        case 1:
                            sql2 = "SELECT * FROM users WHERE users.Name=@email AND (users.userType=0 OR users.userType IS NULL OR users.userType=15);";
                            break;
                        case 2:
                            sql2 = "SELECT * FROM users WHERE (users.email=@email AND users.Admin=@admin);";
                            break;
                        case 3:
                            sql2 = "SELECT * FROM users WHERE users.email=@email AND users.userType=1;";
                            break;
                    }


                    SqlCommand cmd2 = new SqlCommand(sql2);
                    cmd2.Parameters.Add("@email", System.Data.SqlDbType.NVarChar,50).Value = email ?? "";
                    // @admin is bound only in mode 2, the only query that refers to it.
                    if(mode==2) cmd2.Parameters.Add("@admin", System.Data.SqlDbType.Int).Value = admin;

                    cmd2.Connection = myConnection;
                    SqlDataReader myReader = cmd2.ExecuteReader();

                    // Call Read before accessing data
                    if (myReader.Read())
                    {
                        user = getTELREVEXUserSQLOne(myReader,false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return user;
        }
        /// <summary>
        /// Loads the user whose Compteur equals id, mapped with import false, so Password comes
        /// from column 24. It returns null when no row matches or when the query fails, and the
        /// failure message goes to error and the debug log.
        /// </summary>
        public TELREVEXUser getTELREVEXUserFromIdSQL(int id)
        {
            SqlConnection myConnection = null;
            TELREVEXUser user = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql2 = "SELECT * FROM users WHERE (users.Compteur=@id);";


                    SqlCommand cmd2 = new SqlCommand(sql2);
                    cmd2.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    cmd2.Connection = myConnection;
                    SqlDataReader myReader = cmd2.ExecuteReader();

                    // Call Read before accessing data
                    if (myReader.Read())
                    {
                        user = getTELREVEXUserSQLOne(myReader,false);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    cmd2.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return user;
        }
        /// <summary>
        /// Overwrites the editable columns of the users row whose Compteur equals user.Compteur. If
        /// no row has that Compteur, nothing changes and no error is recorded. company_ID,
        /// headLevelTemplates1b and AIApiKey are read by getTELREVEXUserSQLOne but not written
        /// here. AIApiKey has its own method, TELREVEXUserUpdateAPIKeySQL.
        /// </summary>
        public void TELREVEXUserUpdateSQL(TELREVEXUser user)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "UPDATE users SET ";
                    sql = sql + "users.[Name]=@Name,";
                    sql = sql + "users.[param1]=@param1,";
                    sql = sql + "users.[param2]=@param2,";
                    // Column param3 receives user.Password (see the binding below), which matches
                    // the column 24 read in getTELREVEXUserSQLOne.
                    sql = sql + "users.[param3]=@param3,";
                    sql = sql + "users.[param4]=@param4,";
                    sql = sql + "users.[param5]=@param5,";
                    sql = sql + "users.[param6]=@param6,";
                    sql = sql + "users.[param7]=@param7,";
                    sql = sql + "users.[param8]=@param8,";
                    sql = sql + "users.[Groupe]=@Groupe,";
                    sql = sql + "users.[email]=@email,";
                    sql = sql + "users.[info]=@info,";
                    sql = sql + "users.[flag]=@flag,";
                    sql = sql + "users.[startingLevel]=@startingLevel,";
                    sql = sql + "users.[rightString]=@rightString,";
                    sql = sql + "users.[startingLevelDesigns]=@startingLevelDesigns,";
                    sql = sql + "users.[startingLevelCommands]=@startingLevelCommands,";
                    sql = sql + "users.[startingLevelVideos]=@startingLevelVideos,";
                    sql = sql + "users.[startingLevelGroups]=@startingLevelGroups,";
                    sql = sql + "users.[startingLevelDashboard]=@startingLevelDashboard,";
                    sql = sql + "users.[startingLevelMessage]=@startingLevelMessage,";
                    sql = sql + "users.[startingLevelTemplates]=@startingLevelTemplates,";
                    sql = sql + "users.[startingLevelDatabase]=@startingLevelDatabase,";
                    sql = sql + "users.[startingLevelMD]=@startingLevelMD,";
                    sql = sql + "users.[startingLevelTemplates1]=@startingLevelTemplates1,";
                    sql = sql + "users.[startingLevelTemplates1b]=@startingLevelTemplates1b,";
                    sql = sql + "users.[Admin]=@Admin,";
                    sql = sql + "users.[dashboardNum]=@dashboardNum,";
                    sql = sql + "users.[referencedUser]=@referencedUser,";
                    sql = sql + "users.[bookingConfigurationNum]=@bookingConfigurationNum,";
                    sql = sql + "users.[headLevelDesigns]=@headLevelDesigns,";
                    sql = sql + "users.[headLevelVideos]=@headLevelVideos,";
                    sql = sql + "users.[headLevelTemplates]=@headLevelTemplates,";
                    sql = sql + "users.[headLevelDatabase]=@headLevelDatabase,";
                    sql = sql + "users.[headLevel]=@headLevel,";
                    sql = sql + "users.[userType]=@userType,";
                    sql = sql + "users.[var1]=@var1,";
                    sql = sql + "users.[var2]=@var2,";
                    sql = sql + "users.[NameForSearch]=@NameForSearch,";
                    // No trailing comma here, because the WHERE clause follows directly.
                    sql = sql + "users.[fullName]=@fullName ";
                    sql = sql + "WHERE ((users.Compteur)=@Compteur);";

                    SqlCommand cmd = new SqlCommand(sql);

                    // Name and email are bound with Size 50 and info with Size 512, so longer
                    // values are truncated before they are stored. Null strings throughout are
                    // written as empty strings, never as NULL.
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar,50).Value = user.Name ?? "";
                    cmd.Parameters.Add("@param1", SqlDbType.NVarChar,-1).Value = user.param1 ?? "";
                    cmd.Parameters.Add("@param2", SqlDbType.NVarChar,-1).Value = user.param2 ?? "";
                    cmd.Parameters.Add("@param3", SqlDbType.NVarChar,-1).Value = user.Password ?? "";
                    cmd.Parameters.Add("@param4", SqlDbType.NVarChar,-1).Value = user.param4 ?? "";
                    cmd.Parameters.Add("@param5", SqlDbType.NVarChar,-1).Value = user.param5 ?? "";
                    cmd.Parameters.Add("@param6", SqlDbType.NVarChar,-1).Value = user.param6 ?? "";
                    cmd.Parameters.Add("@param7", SqlDbType.NVarChar,-1).Value = user.param7 ?? "";
                    cmd.Parameters.Add("@param8", SqlDbType.NVarChar,-1).Value = user.param8 ?? "";
                    cmd.Parameters.Add("@Groupe", SqlDbType.Int).Value = user.Groupe;
                    cmd.Parameters.Add("@email", SqlDbType.NVarChar,50).Value = user.email ?? "";
                    cmd.Parameters.Add("@info", SqlDbType.NVarChar,512).Value = user.info ?? "";
                    cmd.Parameters.Add("@flag", SqlDbType.Int).Value = user.flag;

                    cmd.Parameters.Add("@startingLevel", SqlDbType.Int).Value = user.startingLevel;
                    cmd.Parameters.Add("@startingLevelDesigns", SqlDbType.Int).Value = user.startingLevelDesigns;
                    cmd.Parameters.Add("@startingLevelCommands", SqlDbType.Int).Value = user.startingLevelCommands;
                    cmd.Parameters.Add("@startingLevelVideos", SqlDbType.Int).Value = user.startingLevelVideos;
                    cmd.Parameters.Add("@startingLevelGroups", SqlDbType.Int).Value = user.startingLevelGroups; 
                    cmd.Parameters.Add("@startingLevelDashboard", SqlDbType.Int).Value = user.startingLevelDashboard;
                    cmd.Parameters.Add("@startingLevelMessage", SqlDbType.Int).Value = user.startingLevelMessage; ;
                    cmd.Parameters.Add("@startingLevelTemplates", SqlDbType.Int).Value = user.startingLevelTemplates;
                    cmd.Parameters.Add("@startingLevelDatabase", SqlDbType.Int).Value = user.startingLevelDatabase;    
                    cmd.Parameters.Add("@startingLevelMD", SqlDbType.Int).Value = user.startingLevelMD;
                    cmd.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, -1).Value = user.startingLevelTemplates1 ?? "";
                    cmd.Parameters.Add("@startingLevelTemplates1b", SqlDbType.Int).Value = user.startingLevelTemplates1b;
                    cmd.Parameters.Add("@Admin", SqlDbType.Int).Value = user.Admin;
                    cmd.Parameters.Add("@dashboardNum", SqlDbType.Int).Value = user.dashboardNum;
                    cmd.Parameters.Add("@referencedUser", SqlDbType.Int).Value = user.referencedUser;
                    cmd.Parameters.Add("@bookingConfigurationNum", SqlDbType.Int).Value = user.bookingConfigurationNum;
                    cmd.Parameters.Add("@headLevelDesigns", SqlDbType.Int).Value = user.headLevelDesigns;
                    cmd.Parameters.Add("@headLevelVideos", SqlDbType.Int).Value = user.headLevelVideos;
                    cmd.Parameters.Add("@headLevelTemplates", SqlDbType.Int).Value = user.headLevelTemplates;
                    cmd.Parameters.Add("@headLevelDatabase", SqlDbType.Int).Value = user.headLevelDatabase;
                    cmd.Parameters.Add("@headLevel", SqlDbType.Int).Value = user.headLevel;

                    cmd.Parameters.Add("@userType", SqlDbType.Int).Value = user.userType;
                    cmd.Parameters.Add("@var1", SqlDbType.Int).Value = user.var1;
                    cmd.Parameters.Add("@var2", SqlDbType.Int).Value = user.var2;

                    // NameForSearch is not taken from the user object. It is recomputed from
                    // user.Name on every update and logged, so it stays tied to the name being
                    // saved.
                    string nameNormalized = getNameForSearch(user.Name,"");

                    AjouteDebugSQL("TELREVEXUserUpdate: NameForSearch="+nameNormalized);

                    cmd.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = nameNormalized ?? "";
                    // fullName receives the same value as Name, so after this update
                    // getTELREVEXUserSQLOne reads the same string from both columns.
                    cmd.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name ?? "";

                    cmd.Parameters.Add("@rightString", System.Data.SqlDbType.NVarChar, -1).Value = user.rightString ?? "";
                    // Compteur identifies the row. It is bound but never changed by the SET list.
                    cmd.Parameters.Add("@Compteur", SqlDbType.Int).Value = user.Compteur;

                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TELREVEXUserUpdate: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Updates only the AIApiKey column of the user whose Compteur is userId, leaving every
        /// other column as it is. A null key is stored as an empty string, and keys longer than 255
        /// characters are truncated by the parameter size.
        /// </summary>
        public void TELREVEXUserUpdateAPIKeySQL(int userId, string AIAPIKey)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "UPDATE users SET users.[AIApiKey]=@AIAPIKey WHERE users.Compteur=@userId";
                    SqlCommand cmd = new SqlCommand(sql, myConnection);
                    
                    cmd.Parameters.Add("@AIAPIKey", SqlDbType.NVarChar, 255).Value = AIAPIKey ?? "";
                    cmd.Parameters.Add("@userId", SqlDbType.Int).Value = userId;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TELREVEXUserUpdateAPIKeySQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes a user row and then that user's rows in logs and logsStats, running each
        /// statement on the caller's already open connection. It runs no transaction of its own and
        /// catches nothing. If a later statement throws, the earlier deletions stay in effect and
        /// the exception reaches the caller. The connection is passed by ref but never reassigned
        /// here.
        /// </summary>
        public void TELREVEXUserDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string sql = "DELETE FROM users WHERE (((users.Compteur)=@id));";

            SqlCommand cmd = new SqlCommand(sql);

            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // Every statement gets a new SqlCommand with its own @id parameter, because the
            // previous command was disposed.
            sql = "DELETE FROM logs WHERE (((logs.idUser)=@id));";

            cmd = new SqlCommand(sql);

            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            sql = "DELETE FROM logsStats WHERE (((logsStats.idUser)=@id));";

            cmd = new SqlCommand(sql);

            cmd.Connection = myConnection;
            cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }
        /// <summary>
        /// Opens a write connection and runs TELREVEXUserDelete1SQL on it. A failure in any of the
        /// three deletes stops the remaining ones and is recorded in error but not logged. Callers
        /// get no return value, so error is the only way to tell whether the user was removed.
        /// </summary>
        public void TELREVEXUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    TELREVEXUserDelete1SQL(ref myConnection, id);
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }

}
