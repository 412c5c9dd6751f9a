/*
 * Routes company, user, room, booking and dashboard storage calls to one of three backends chosen
 * by TVT.typeDB: 1 goes to the matching CE method, 2 to the matching SQL method, and any other
 * value runs an inline OleDb path written here. Each inline OleDb path opens its own connection,
 * runs one or more commands, then closes the connection if it is open and disposes it in a finally
 * block. Those commands mix values written straight into the SQL text with positional ?
 * parameters. Exceptions on the inline paths are not rethrown: the message is stored in the error
 * field and some paths also log it through TVT.AjouteDebug. When TVT.traceDuration is set, each
 * inline path logs its elapsed milliseconds, and the room, building and IPX800 methods act only
 * when typeDB is 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
		#region Companies and levels

        /// <summary>
        /// Clears company levels for id in the given mode, passing mode through unchanged to
        /// whichever backend handles it. On the OleDb path the actual work is done by
        /// CompaniesLevelsDelete1 on a connection opened here.
        /// </summary>
        public void CompaniesLevelsClear(int id, int mode)
        {
            // typeDB picks the backend: 1 and 2 hand off to the CE and SQL variants, and any other
            // value, including 0 or negative numbers, falls into the default OleDb branch.
            switch (TVT.typeDB)
            {
                case 1:
                    CompaniesLevelsClearCE(id, mode);
                    break;
                case 2:
                    CompaniesLevelsClearSQL(id, mode);
                    break;
                default:                
                    OleDbConnection myConnection = null;
                    // Masking with Int32.MaxValue clears the sign bit, so the tick count stays
                    // between 0 and Int32.MaxValue. The end time is masked the same way, so a
                    // start of 1000 and an end of 1250 logs 250 ms.
                    int t1 = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        // Uses the writable connection string; the read methods further down use
                        // myConnectionStringRead instead.
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The connection is passed by ref already open; closing and disposing
                            // it remains the job of the finally block below.
                            this.CompaniesLevelsDelete1(ref myConnection, id, mode);
                            
                        }
                    }
                    catch (Exception E1)
                    {
                        // The exception is swallowed here, so callers learn of a failure only by
                        // reading error afterwards.
                        this.error = E1.Message;
                    }


                    finally
                    {
                        // Runs on success and failure alike. Close is called only if the
                        // connection reached Open, while Dispose is called whenever the object was
                        // created.
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                            myConnection.Dispose();
                        }
                    }
                    // Logged after the connection has been released, so the figure covers
                    // creating, opening, running and closing.
                    if (TVT.traceDuration)
                    {//debug code
                        // Both the start and end values were masked the same way before this
                        // subtraction.
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("CompaniesLevelsClear: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Inserts a child row in Companies whose master_companyID refers to master; the new row
        /// gets a name but no password.
        /// </summary>
        public void CompaniesLevelsAddSubLevel(int master, string name)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    CompaniesLevelsAddSubLevelCE(master, name);
                    break;
                case 2:
                    CompaniesLevelsAddSubLevelSQL(master, name);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int t1 = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Only name goes through a ? placeholder. master is written into the
                            // text as a quoted literal, so master 7 yields VALUES (?,'7');
                            string mySQL = "INSERT INTO Companies([Name],[master_companyID]) VALUES (" + "?,";
                            mySQL += "'" + master.ToString() + "');";
                            // Logged before the null check; concatenating a null name just prints
                            // nothing after "name:".
                            TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);//debugcode
                            // A null name becomes an empty string, so the parameter always carries
                            // a string value.
                            if (name == null) name = "";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            // OleDb binds parameters by position, not by the "@Name" label, so
                            // this single parameter fills the single ?. Char with size 50 sets the
                            // declared length.
                            myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                            myCommand.Connection = myConnection;
                            // If the insert throws, the command's Dispose is skipped and control
                            // goes to the catch, while finally still releases the connection.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception E1)
                    {
                        this.error = E1.Message;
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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }
        /// <summary>
        /// Inserts a top-level company row with a name and password and no master_companyID value.
        /// </summary>
        public void CompaniesAddNewCompany(string name, string password)//add a new company
        {
            switch (TVT.typeDB)
            {
                case 1:
                    CompaniesAddNewCompanyCE(name, password);
                    break;
                case 2:
                    CompaniesAddNewCompanySQL(name, password);
                    break;
                default:

                    // The start time is taken before the connection is created, so connection
                    // setup counts in the logged duration.
                    int t1 = Environment.TickCount & Int32.MaxValue;

                    OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Both values travel as positional parameters, Name then password,
                            // matching the order of the two ? marks and of the Add calls below.
                            string mySQL = "INSERT INTO Companies([Name],[password]) VALUES (" + "?,";
                            mySQL += "?);";

                            // Nulls are replaced with empty strings before binding.
                            if (name == null) name = "";
                            if (password == null) password = "";

                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                            myCommand.Parameters.Add("@password", OleDbType.Char, 50).Value = password;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception E)
                    {
                        this.error = E.Message;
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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("CompaniesAddNewCompany: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }
#endregion


#region Users

        /// <summary>
        /// Returns one company's users sorted by name. import matters only to the SQL backend,
        /// which also receives two zero arguments; the CE backend gets only company_ID.
        /// </summary>
        public List<TVTUser> getTVTUserList(int company_ID, bool import)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTUserListCE(company_ID);
                case 2:
                    return getTVTUserListSQL(company_ID, import, 0, 0);
                default:
                    // Created before the try, so if reading fails part way, the rows already read
                    // are still returned rather than null.
                    List<TVTUser> items = new List<TVTUser>();

                    OleDbConnection myConnection = null;
                    int t1 = Environment.TickCount & Int32.MaxValue;
                    
                    try
                    {
                        // Reads go through myConnectionStringRead, unlike the insert, update and
                        // delete methods, which use myConnectionString.
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // company_ID is an int, so its text form goes straight into the WHERE
                            // clause; 12 gives ((users.company_ID)=12).
                            string mySQL = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID.ToString() + ") ORDER BY users.name;";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);

                            myCommand.Connection = myConnection;
                            // SELECT * returns columns in the table's stored order. Every ordinal
                            // read below assumes that order, so adding, removing or moving a
                            // column in users shifts every later index.
                            OleDbDataReader dr1 = myCommand.ExecuteReader();
                            // Read advances one row per pass and returns false after the last row;
                            // with no matching users the list stays empty.
                            while (dr1.Read())
                            {
                                // A new object is built for each row. A NULL column leaves the
                                // matching field at whatever default TVTUser gives it.
                                TVTUser item = new TVTUser();
                                // Ordinal 0 is the row key, the same Compteur that TVTUserUpdate
                                // and TVTUserDelete1 match in their WHERE clauses.
                                if (!dr1.IsDBNull(0)) item.Compteur = dr1.GetInt32(0);

                                if (!dr1.IsDBNull(1)) item.Name = dr1.GetString(1);
                                if (!dr1.IsDBNull(2)) item.Password = dr1.GetString(2);
                                if (!dr1.IsDBNull(3)) item.Groupe = dr1.GetInt32(3);

                                if (!dr1.IsDBNull(4)) item.email = dr1.GetString(4);
                                if (!dr1.IsDBNull(5)) item.info = dr1.GetString(5);
                                if (!dr1.IsDBNull(6)) item.company_ID = dr1.GetInt32(6);
                                if (!dr1.IsDBNull(7)) item.flag = dr1.GetInt32(7);

                                if (!dr1.IsDBNull(8)) item.startingLevel = dr1.GetInt32(8);
                                if (!dr1.IsDBNull(9)) item.rightString = dr1.GetString(9);
                                if (!dr1.IsDBNull(10)) item.startingLevelDesigns = dr1.GetInt32(10);
                                if (!dr1.IsDBNull(11)) item.startingLevelVideos = dr1.GetInt32(11);

                                if (!dr1.IsDBNull(12)) item.startingLevelGroups = dr1.GetInt32(12);
                                if (!dr1.IsDBNull(13)) item.startingLevelTemplates = dr1.GetInt32(13);
                                // startingLevelTemplates1 is read as a string, unlike the
                                // neighbouring level columns, and TVTUserUpdate writes it back
                                // through a 255-length parameter.
                                if (!dr1.IsDBNull(14)) item.startingLevelTemplates1 = dr1.GetString(14);
                                if (!dr1.IsDBNull(15)) item.Admin = dr1.GetInt32(15);

                                if (!dr1.IsDBNull(16)) item.referencedUser = dr1.GetInt32(16);
                                if (!dr1.IsDBNull(17)) item.startingLevelDatabase = dr1.GetInt32(17);
                                if (!dr1.IsDBNull(18)) item.startingLevelTemplates1b = dr1.GetInt32(18);
                                if (!dr1.IsDBNull(19)) item.dashboardNum = dr1.GetInt32(19);

                                if (!dr1.IsDBNull(20)) item.startingLevelDashboard = dr1.GetInt32(20);
                                if (!dr1.IsDBNull(21)) item.startingLevelMessage = dr1.GetInt32(21);
                                if (!dr1.IsDBNull(22)) item.param1 = dr1.GetString(22);
                                if (!dr1.IsDBNull(23)) item.param2 = dr1.GetString(23);

                                if (!dr1.IsDBNull(24)) item.param3 = dr1.GetString(24);
                                if (!dr1.IsDBNull(25)) item.param4 = dr1.GetString(25);
                                if (!dr1.IsDBNull(26)) item.param5 = dr1.GetString(26);
                                if (!dr1.IsDBNull(27)) item.headLevelDesigns = dr1.GetInt32(27);

                                if (!dr1.IsDBNull(28)) item.headLevelVideos = dr1.GetInt32(28);
                                if (!dr1.IsDBNull(29)) item.headLevelTemplates = dr1.GetInt32(29);
                                if (!dr1.IsDBNull(30)) item.headLevelDatabase = dr1.GetInt32(30);
                                if (!dr1.IsDBNull(31)) item.headLevelTemplates1b = dr1.GetInt32(31);

                                if (!dr1.IsDBNull(32)) item.headLevel = dr1.GetInt32(32);
                                if (!dr1.IsDBNull(33)) item.bookingConfigurationNum = dr1.GetInt32(33);
                                if (!dr1.IsDBNull(34)) item.startingLevelCommands = dr1.GetInt32(34);
                                if (!dr1.IsDBNull(35)) item.startingLevelMD = dr1.GetInt32(35);

                                // Runs only after every column has been copied, so rightString
                                // here is either the stored value or the TVTUser default when the
                                // column was NULL.
                                item.R.chargeRights(item.rightString);
                                
                                items.Add(item);
                            }
                            // The reader is closed here before the finally block closes the
                            // connection.
                            dr1.Close();
                            dr1.Dispose();
                        }
                    }
                    catch (Exception E)
                    {
                        // The message is both kept in error and sent to the debug log, and the
                        // method still returns the list below.
                        this.error = E.Message;
                        TVT.AjouteDebug(error);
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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("getTVTUserList: duration of SQL: " + t2.ToString() + "ms");
                    }

                    // Empty when the company has no users or when opening the connection failed;
                    // this branch never returns null.
                    return items;
            }
        }

        /// <summary>
        /// Writes every editable field of user back to the row whose Compteur equals user.Compteur;
        /// company_ID is not among the columns set.
        /// </summary>
        public void TVTUserUpdate(TVTUser user)
        {
            // When cannotSaveRights is set, the method returns before the backend switch, so none
            // of the three backends receives the update.
            if (user.cannotSaveRights) return;
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserUpdateCE(user);
                    break;
                case 2:
                    TVTUserUpdateSQL(user);
                    break;
                default:

                    // Timing starts before the connection is created, so opening time is included.
                    int t1 = Environment.TickCount & Int32.MaxValue;
                    OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Text columns use ? placeholders, while numeric fields are written
                            // inline as quoted literals. The eleven ? marks appear in this order:
                            // Name, Password, param1 to param5, email, info, rightString,
                            // startingLevelTemplates1. The parameters added below must follow the
                            // same order, because OleDb matches them by position.
                            string mySQL = "UPDATE users SET users.[Name]=?,users.[Password]=?,users.[param1]=?,users.[param2]=?,users.[param3]=?,users.[param4]=?,users.[param5]=?,";
                            mySQL += "users.[Groupe]='" + user.Groupe.ToString() + "',";
                            mySQL += "users.[email]=?,";

                            mySQL += "users.[info]=?,";
                            mySQL += "users.[flag]='" + user.flag.ToString() + "',";
                            mySQL += "users.[startingLevel]='" + user.startingLevel.ToString() + "',";
                            mySQL += "users.[rightString]=?,";
                            mySQL += "users.[startingLevelDesigns]='" + user.startingLevelDesigns.ToString() + "',";

                            mySQL += "users.[startingLevelCommands]='" + user.startingLevelCommands.ToString() + "',";
                            mySQL += "users.[startingLevelVideos]='" + user.startingLevelVideos.ToString() + "',";
                            mySQL += "users.[startingLevelGroups]='" + user.startingLevelGroups.ToString() + "',";
                            mySQL += "users.[startingLevelDashboard]='" + user.startingLevelDashboard.ToString() + "',";
                            mySQL += "users.[startingLevelMessage]='" + user.startingLevelMessage.ToString() + "',";
                            mySQL += "users.[startingLevelTemplates]='" + user.startingLevelTemplates.ToString() + "',";
                            mySQL += "users.[startingLevelDatabase]='" + user.startingLevelDatabase.ToString() + "',";
                            mySQL += "users.[startingLevelMD]='" + user.startingLevelMD.ToString() + "',";
                            mySQL += "users.[startingLevelTemplates1]=?,";
                            mySQL += "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b.ToString() + "',";

                            mySQL += "users.[Admin]='" + user.Admin.ToString() + "',";
                            mySQL += "users.[dashboardNum]='" + user.dashboardNum.ToString() + "',";
                            mySQL += "users.[referencedUser]='" + user.referencedUser.ToString() + "',";
                            mySQL += "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum.ToString() + "',";
                            mySQL += "users.[headLevelDesigns]='" + user.headLevelDesigns.ToString() + "',";
                            mySQL += "users.[headLevelVideos]='" + user.headLevelVideos.ToString() + "',";
                            mySQL += "users.[headLevelTemplates]='" + user.headLevelTemplates.ToString() + "',";
                            mySQL += "users.[headLevelDatabase]='" + user.headLevelDatabase.ToString() + "',";
                            mySQL += "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b.ToString() + "',";

                            // The last SET item has no trailing comma; every earlier piece ends
                            // with one, so a new column added in the middle needs its own comma.
                            mySQL += "users.[headLevel]='" + user.headLevel.ToString() + "'";

                            // This clause limits the update to one row. Compteur is the key read
                            // at ordinal 0 by getTVTUserList or set by TVTUserAdd.
                            mySQL += " WHERE ((users.Compteur)=" + user.Compteur.ToString() + ");";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            // Name and Password are bound as they are given; unlike TVTUserAdd, no
                            // empty-string substitution is made here.
                            myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                            myCommand.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;

                            // The param fields are declared with length 4000. Name, Password and
                            // email use 50, and info uses 512.
                            myCommand.Parameters.Add("@param1", OleDbType.Char, 4000).Value = user.param1;
                            myCommand.Parameters.Add("@param2", OleDbType.Char, 4000).Value = user.param2;
                            myCommand.Parameters.Add("@param3", OleDbType.Char, 4000).Value = user.param3;
                            myCommand.Parameters.Add("@param4", OleDbType.Char, 4000).Value = user.param4;
                            myCommand.Parameters.Add("@param5", OleDbType.Char, 4000).Value = user.param5;


                            myCommand.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;

                            myCommand.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;

                            // A null or empty rights string is stored as an empty string with a
                            // fixed declared size of 50.
                            if ((user.rightString == null) || (user.rightString == ""))
                            {
                                myCommand.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                            }
                            else
                            {
                                // Otherwise the declared size is twice the length plus one. For
                                // "abc", len is 3, then 4, so the size is 8, which stays above the
                                // text length.
                                int len = user.rightString.Length;
                                len += 1;
                                myCommand.Parameters.Add("@rightString", OleDbType.Char, len * 2).Value = user.rightString;
                            }

                            // Bound last because its ? is the last placeholder in the SET list.
                            myCommand.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = user.startingLevelTemplates1;

                            myCommand.Connection = myConnection;
                            // If no row has this Compteur, the statement affects zero rows and no
                            // error is recorded.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        }
                    }
                    catch (Exception E1)
                    {
                        this.error = E1.Message;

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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }


        /// <summary>
        /// Deletes one user by Compteur on a connection the caller has already opened. It neither
        /// opens nor closes the connection, and exceptions propagate to the caller's catch.
        /// </summary>
        public void TVTUserDelete1(ref OleDbConnection myConnection, int id)
        {
                // DELETE * FROM is the Access/Jet form of the statement. id is written inline, so
                // 5 gives (((users.Compteur)=5)).
                string mySQL = "DELETE * FROM users WHERE (((users.Compteur)=" + id.ToString() + "));";
                OleDbCommand myCommand = new OleDbCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                // This Dispose is skipped if ExecuteNonQuery throws; the caller's finally still
                // disposes the connection.
                myCommand.Dispose();
        }

        public void TVTUserDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserDeleteCE(id);
                    break;
                case 2:
                    TVTUserDeleteSQL(id);
                    break;
                default:
                    OleDbConnection myConnection = null;
                    int t1 = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // A missing id deletes nothing and leaves error untouched.
                            this.TVTUserDelete1(ref myConnection, id);
                            
                        }
                    }
                    catch (Exception E1)
                    {
                        // Errors from TVTUserDelete1 land here, since that helper has no catch of
                        // its own.
                        this.error = E1.Message;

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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }

        /// <summary>
        /// Inserts user under the company_ID argument rather than any company value held in user,
        /// then writes the new key back into user.Compteur.
        /// </summary>
        public void TVTUserAdd(TVTUser user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserAddCE(user, company_ID);
                    break;
                case 2:
                    TVTUserAddSQL(user, company_ID);
                    break;
                default:

                    int t1 = Environment.TickCount & Int32.MaxValue;

                    OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Thirty columns are listed here. The VALUES pieces appended below
                            // must supply exactly thirty items in the same order.
                            string mySQL = "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]) VALUES (";
                            // Six ? marks appear in the VALUES list: Name, Password, email, info,
                            // rightString, startingLevelTemplates1. The parameters added later
                            // follow that order.
                            mySQL += "?,";
                            mySQL += "?,";
                            mySQL += "'" + user.Groupe.ToString() + "',";
                            mySQL += "?,";
                            mySQL += "?,";
                            // The company_ID argument goes in as a quoted literal, so 12 becomes
                            // '12'.
                            mySQL += "'" + company_ID.ToString() + "',";

                            mySQL += "'" + user.flag.ToString() + "',";
                            mySQL += "'" + user.startingLevel.ToString() + "',";
                            mySQL += "?,";
                            mySQL += "'" + user.startingLevelDesigns.ToString() + "',";
                            mySQL += "'" + user.startingLevelCommands.ToString() + "',";
                            mySQL += "'" + user.startingLevelVideos.ToString() + "',";
                            mySQL += "'" + user.startingLevelGroups.ToString() + "',";
                            mySQL += "'" + user.startingLevelDashboard.ToString() + "',";
                            mySQL += "'" + user.startingLevelMessage.ToString() + "',";
                            mySQL += "'" + user.startingLevelTemplates.ToString() + "',";
                            mySQL += "'" + user.startingLevelDatabase.ToString() + "',";
                            mySQL += "'" + user.startingLevelMD.ToString() + "',";
                            mySQL += "?,";
                            mySQL += "'" + user.startingLevelTemplates1b.ToString() + "',";
                            mySQL += "'" + user.Admin.ToString() + "',";
                            mySQL += "'" + user.dashboardNum.ToString() + "',";
                            mySQL += "'" + user.referencedUser.ToString() + "',";
                            mySQL += "'" + user.bookingConfigurationNum.ToString() + "',";
                            mySQL += "'" + user.headLevelDesigns.ToString() + "',";
                            mySQL += "'" + user.headLevelVideos.ToString() + "',";
                            mySQL += "'" + user.headLevelTemplates.ToString() + "',";
                            mySQL += "'" + user.headLevelDatabase.ToString() + "',";
                            mySQL += "'" + user.headLevelTemplates1b.ToString() + "',";

                            mySQL += "'" + user.headLevel.ToString() + "');";
                            // Logged before the null substitution, so a null name appears as
                            // nothing after the colon.
                            TVT.AjouteDebug("TVTUserAdd:" + user.Name);//debugcode
                            // These assignments change the caller's TVTUser object, not just the
                            // values sent to the database.
                            if (user.Name == null) user.Name = "";
                            if (user.Password == null) user.Password = "";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                            myCommand.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;

                            // email and info get no null replacement before binding.
                            myCommand.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;

                            myCommand.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;

                            // Same sizing rule as in TVTUserUpdate: an empty string gets size 50,
                            // and anything else gets (length + 1) * 2.
                            if ((user.rightString == null) || (user.rightString == ""))
                            {
                                myCommand.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                            }
                            else
                            {
                                int len = user.rightString.Length;
                                len += 1;
                                myCommand.Parameters.Add("@rightString", OleDbType.Char, len * 2).Value = user.rightString;
                            }

                            myCommand.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = user.startingLevelTemplates1;

                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // Reuses the same command on the same open connection; @@Identity on
                            // that connection reports the autonumber created by the insert just
                            // run.
                            mySQL = "Select @@Identity";
                            myCommand.CommandText = mySQL;
                            // ExecuteScalar returns an object that is unboxed to int. If the
                            // insert threw, execution never reaches this line and Compteur keeps
                            // its previous value.
                            user.Compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception E1)
                    {
                        // The message is kept in error and logged with a prefix naming this
                        // method.
                        this.error = E1.Message;
                        TVT.AjouteDebug("TVTUserAdd: error: " + error);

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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }
#endregion


#region Rooms
        /// <summary>
        /// Only the SQL backend (typeDB 2) can find a room; every other backend gets null. The
        /// lookup calls getRoomSQL with id and mode 1 and returns the first match, or null when the
        /// list is null or empty.
        /// </summary>
        public Room findRoom(int company_ID, int id)
        {
            if (TVT.typeDB == 2)
            {
                List<Room> rooms = getRoomSQL(id, 1);
                if (rooms != null)
                {
                    if (rooms.Count > 0) return rooms[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Same pattern for buildings: typeDB 2 only, returning the first element of
        /// getBatimentSQL(id, 1) or null.
        /// </summary>
        public Batiment findBatiment(int id)
        {
            if (TVT.typeDB == 2)
            {
                List<Batiment> batiments = getBatimentSQL(id, 1);
                if (batiments != null)
                {
                    if (batiments.Count > 0) return batiments[0];
                }
            }
            return null;
        }
        /// <summary>
        /// Does nothing unless typeDB is 2; id and com are passed through unchanged.
        /// </summary>
        public void BatimentUpdateUbeeLastModified(int id, int com)
        {
            if (TVT.typeDB == 2)
            {
                BatimentUpdateUbeeLastModifiedSQL(id, com);
            }
        }
        /// <summary>
        /// Same typeDB 2 guard; other backends ignore the call.
        /// </summary>
        public void IPX800UpdateLastModified(int id, int com)
        {
            if (TVT.typeDB == 2)
            {
                IPX800UpdateLastModifiedSQL(id, com);
            }
        }
        /// <summary>
        /// Forwards the four values to the SQL backend in the same order; nothing happens for other
        /// backends.
        /// </summary>
        public void IPX800ValsLastModified(int id, int i1, int i2, int o1, int o2)
        {
            if (TVT.typeDB == 2)
            {
                IPX800ValsLastModifiedSQL(id, i1, i2, o1, o2);
            }
        }
#endregion


#region Bookings
        /// <summary>
        /// The CE backend receives only company_ID, and the SQL backend receives both arguments.
        /// Any other backend gets null, so callers have to handle null here.
        /// </summary>
        public List<TVTBookingElt> getTVTRoomBookingElts(int company_ID, int id)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTRoomBookingEltsCE(company_ID);
                case 2:
                    return getTVTRoomBookingEltsSQL(company_ID, id);
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Only the SQL backend saves bookings; typeDB 1 and the default case return without doing
        /// anything.
        /// </summary>
        public void TVTBookingUpdate(TVTBookingElt user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    break;
                case 2:
                    TVTBookingUpdateSQL(user, company_ID);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// mode defaults to 0 and reaches only the SQL backend; the default case returns null.
        /// </summary>
        public List<Batiment> getBatiments(int bookingElt, int mode = 0)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getBatimentCE(bookingElt);
                case 2:
                    return getBatimentSQL(bookingElt, mode);
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// As with TVTBookingUpdate, deletion happens only when typeDB is 2.
        /// </summary>
        public void TVTBookingDelete(int bookingElt)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    break;
                case 2:
                    TVTBookingDeleteSQL(bookingElt);
                    break;
                default:
                    break;
            }
        }
#endregion


#region Dashboard
        /// <summary>
        /// Returns one dashboard's items in order-column order. It uses the same read connection
        /// string as getTVTUserList, and likewise returns a list even when reading fails.
        /// </summary>
        public List<TVTDashboardItem> getTVTDashboardItemList(int dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    return getTVTDashboardItemListCE(dashboard);
                case 2:
                    return getTVTDashboardItemListSQL(dashboard);
                default:
                    List<TVTDashboardItem> items = new List<TVTDashboardItem>();

                    OleDbConnection myConnection = null;
                    int t1 = Environment.TickCount & Int32.MaxValue;
                    
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionStringRead);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // dashboard is inlined as an int. The ordinals 0 to 10 read below
                            // assume the stored column order of ApplicationItems.
                            string mySQL = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order;";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);

                            myCommand.Connection = myConnection;
                            OleDbDataReader dr1 = myCommand.ExecuteReader();
                            while (dr1.Read())
                            {
                                TVTDashboardItem item = new TVTDashboardItem();
                                // compteur at ordinal 0 is the key that TVTDashboardItemsUpdate
                                // matches in its WHERE clause.
                                if (!dr1.IsDBNull(0)) item.compteur = dr1.GetInt32(0);
                                if (!dr1.IsDBNull(1)) item.dashboard = dr1.GetInt32(1);
                                if (!dr1.IsDBNull(2)) item.type = dr1.GetInt32(2);

                                if (!dr1.IsDBNull(3)) item.mid = dr1.GetInt32(3);
                                if (!dr1.IsDBNull(4)) item.order = dr1.GetInt32(4);
                                if (!dr1.IsDBNull(5)) item.name = dr1.GetString(5);
                                if (!dr1.IsDBNull(6)) item.Param1 = dr1.GetString(6);

                                if (!dr1.IsDBNull(7)) item.Param2 = dr1.GetString(7);
                                if (!dr1.IsDBNull(8)) item.Param3 = dr1.GetString(8);
                                if (!dr1.IsDBNull(9)) item.Param4 = dr1.GetString(9);
                                if (!dr1.IsDBNull(10)) item.Param5 = dr1.GetString(10);
                                    items.Add(item);
                            }
                            // The reader is closed before the finally block releases the
                            // connection.
                            dr1.Close();
                            dr1.Dispose();
                        }
                    }
                    catch (Exception E)
                    {
                        this.error = E.Message;
                        TVT.AjouteDebug(error);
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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + t2.ToString() + "ms");
                    }
                    // Empty when nothing matched or the connection failed, and partial if an
                    // exception hit mid-read; this branch never returns null.
                    return items;

            }
        }
        /// <summary>
        /// Rewrites name, type, mid, order and Param1 to Param5 of the item whose Compteur equals
        /// user.compteur; the dashboard column is left as it is.
        /// </summary>
        public void TVTDashboardItemsUpdate(TVTDashboardItem user)
        {
            switch (TVT.typeDB)
            {
                
                case 1:
                    TVTDashboardItemsUpdateCE(user);
                    break;
                case 2:
                    TVTDashboardItemsUpdateSQL(user);
                    break;
                default:

                    int t1 = Environment.TickCount & Int32.MaxValue;

                    OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Six ? marks appear, name first and then Param1 to Param5, matching
                            // the order of the parameters added below. type, mid and order go in
                            // as quoted literals.
                            string mySQL = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                            mySQL += ",ApplicationItems.[type]='" + user.type.ToString() + "'";
                            mySQL += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                            mySQL += ",ApplicationItems.[order]='" + user.order.ToString() + "'";
                            mySQL += ",ApplicationItems.[Param1]=?,ApplicationItems.[Param2]=?,ApplicationItems.[Param3]=?,ApplicationItems.[Param4]=?,ApplicationItems.[Param5]=?";

                            mySQL += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                            // The full SQL text is logged on every call, whether or not
                            // traceDuration is set. Parameter values do not appear in it.
                            TVT.AjouteDebug("TVTDashboardItem:" + mySQL);
                            OleDbCommand myCommand = new OleDbCommand(mySQL);

                            // name is declared with size 255 and each Param with 4000, the same
                            // width the user param fields use.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myConnection;
                            // An item whose compteur matches no row updates nothing, and no error
                            // is recorded.
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        }

                    }
                    catch (Exception E1)
                    {
                        this.error = E1.Message;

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
                    if (TVT.traceDuration)
                    {//debug code
                        int t2 = (Environment.TickCount & Int32.MaxValue) - t1;
                        TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + t2.ToString() + "ms");
                    }
                    break;
            }
        }
#endregion
    }
}
