/*
 * Adds companies and sub-levels, reads, updates, adds and deletes users, and reads and updates
 * dashboard items, with some room, building, IPX800 and booking calls alongside. Each public
 * method first switches on TVT.typeDB. For CE or SQLSERVER it hands the work to a backend-specific
 * method and returns at once. Only other values fall through to an OleDb path that opens a fresh
 * connection, runs one statement and closes and disposes that connection in finally, using
 * myConnectionStringRead for reads and myConnectionString for writes. OleDb failures are not
 * rethrown: the message goes into the shared error field, and when TVT.traceDuration is set the
 * elapsed milliseconds are logged through TVT.AjouteDebug.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts a Companies row whose master_companyID is set to master, so the new row hangs
        /// under an existing company entry. Nothing is returned; after the call, the only sign of
        /// failure is the error field.
        /// </summary>
        public void CompaniesLevelsAddSubLevel(int master, string name)
        {
            // For CE and SQLSERVER the backend method does all the work, and the return skips the
            // OleDb code below, including the duration trace.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    CompaniesLevelsAddSubLevelCE(master, name);
                    return; 
                case TVTACCESS.SQLSERVER:
                    CompaniesLevelsAddSubLevelSQL(master, name);
                    return;
            }

            OleDbConnection myConnection = null ;

            // Masking with Int32.MaxValue clears the sign bit, so the value is never negative even
            // after Environment.TickCount wraps. For example a raw count of -5 becomes 2147483643.
            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the name is bound through a ? placeholder, while master is written into
                    // the SQL text as a quoted literal. With master 7 the statement reads INSERT
                    // INTO Companies([Name],[master_companyID]) VALUES (?,'7');
                    String SQL = "INSERT INTO Companies([Name],[master_companyID]) VALUES (";
                    SQL += "?,";
                    SQL += "'" + master.ToString() + "');";

                    // Logged before the null check below, so a null name shows as nothing after
                    // "name:".
                    TVT.AjouteDebug("CompaniesLevelsAddSubLevel:" + master.ToString() + " name:" + name);
                    // A null name becomes "" so the parameter always carries a string. OleDb binds
                    // ? placeholders by position, so "@Name" is only a label; the order of the Add
                    // calls is what matters.
                    if (name == null) name = "";
                    OleDbCommand myCommand = new OleDbCommand(SQL);
                    myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed and only its message is kept. Callers must inspect
                // error to learn that the insert failed. The finally block still releases the
                // connection.
                this.error = e.Message;
            }
            finally
            {
                // myConnection stays null if the constructor threw, and stays Closed if Open
                // threw. Close is called only on an open connection, but Dispose runs in both the
                // open and the closed case.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The timing is taken after the connection is released, so it covers open, execute and
            // close. A start of 1000 and a stop of 1250 log "250ms".
            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("CompaniesLevelsAddSubLevel: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a Companies row with a name and a password, both bound as parameters.
        /// master_companyID is not part of this insert.
        /// </summary>
        public void CompaniesAddNewCompany(string name, string password)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    CompaniesAddNewCompanyCE(name, password);
                    return;
                case TVTACCESS.SQLSERVER:
                    CompaniesAddNewCompanySQL(name, password);
                    return;
            }

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            OleDbConnection myConnection = null ;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // There are two positional placeholders, bound below in the order name, then
                    // password.
                    string SQL = "INSERT INTO Companies([Name],[password]) VALUES (";
                    SQL += "?,";
                    SQL += "?);";

                    // Null arguments become "" so neither parameter is left without a string
                    // value.
                    if (name == null) name = "";
                    if (password == null) password = "";
                    OleDbCommand myCommand = new OleDbCommand(SQL);
                    myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = name;
                    myCommand.Parameters.Add("@password", OleDbType.Char, 50).Value = password;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("CompaniesAddNewCompany: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the users of one company, sorted by name. The CE backend receives only
        /// company_ID, so import matters only for the SQL Server call, which also gets the fixed
        /// extra arguments 0, 0 and "".
        /// </summary>
        public List<TVTUser> getTVTUserList(int company_ID, bool import)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getTVTUserListCE(company_ID);
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXUserListSQL(company_ID, import, 0, 0, "");
            }

            // The list is created before the try. The OleDb path therefore never returns null: it
            // is empty when nothing matches or the connection fails, and it holds the rows already
            // read if an exception hits mid-loop.
            List<TVTUser> users = new List<TVTUser>();

            OleDbConnection myConnection = null ;

            int startingTicks = Environment.TickCount & Int32.MaxValue;


            try
            {
                // Reads use myConnectionStringRead, while every write in this file uses
                // myConnectionString.
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID is an int, so concatenation yields a plain number: for company 12
                    // the condition is ((users.company_ID)=12). Because of SELECT *, the table's
                    // column order must match the ordinals read below.
                    String SQL = "SELECT * FROM users WHERE ((users.company_ID)=" + company_ID.ToString() + ") ORDER BY users.name;";

                    OleDbCommand myCommand = new OleDbCommand(SQL);
                    myCommand.Connection = myConnection;

                    OleDbDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTUser u = new TVTUser();

                        // Each column is copied only when it is not DBNull; otherwise the TVTUser
                        // field keeps the value its constructor gave it. GetInt32 and GetString
                        // throw if a column has a different type, and that ends the whole read in
                        // the catch.
                        if (!reader.IsDBNull(0)) u.Compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) u.Name = reader.GetString(1);
                        if (!reader.IsDBNull(2)) u.Password = reader.GetString(2);
                        if (!reader.IsDBNull(3)) u.Groupe = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) u.email = reader.GetString(4);
                        if (!reader.IsDBNull(5)) u.info = reader.GetString(5);
                        if (!reader.IsDBNull(6)) u.company_ID = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) u.flag = reader.GetInt32(7);
                        if (!reader.IsDBNull(8)) u.startingLevel = reader.GetInt32(8);
                        if (!reader.IsDBNull(9)) u.rightString = reader.GetString(9);
                        if (!reader.IsDBNull(10)) u.startingLevelDesigns = reader.GetInt32(10);
                        if (!reader.IsDBNull(11)) u.startingLevelVideos = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) u.startingLevelGroups = reader.GetInt32(12);
                        if (!reader.IsDBNull(13)) u.startingLevelTemplates = reader.GetInt32(13);
                        // Column 14 is read as a string, while the neighbouring startingLevel
                        // columns are read as ints. The column's stored type must stay text for
                        // this call to succeed.
                        if (!reader.IsDBNull(14)) u.startingLevelTemplates1 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) u.Admin = reader.GetInt32(15);
                        if (!reader.IsDBNull(16)) u.referencedUser = reader.GetInt32(16);
                        if (!reader.IsDBNull(17)) u.startingLevelDatabase = reader.GetInt32(17);
                        if (!reader.IsDBNull(18)) u.startingLevelTemplates1b = reader.GetInt32(18);
                        if (!reader.IsDBNull(19)) u.dashboardNum = reader.GetInt32(19);
                        if (!reader.IsDBNull(20)) u.startingLevelDashboard = reader.GetInt32(20);
                        if (!reader.IsDBNull(21)) u.startingLevelMessage = reader.GetInt32(21);
                        if (!reader.IsDBNull(22)) u.param1 = reader.GetString(22);
                        if (!reader.IsDBNull(23)) u.param2 = reader.GetString(23);
                        if (!reader.IsDBNull(24)) u.param3 = reader.GetString(24);
                        if (!reader.IsDBNull(25)) u.param4 = reader.GetString(25);
                        if (!reader.IsDBNull(26)) u.param5 = reader.GetString(26);
                        if (!reader.IsDBNull(27)) u.headLevelDesigns = reader.GetInt32(27);
                        if (!reader.IsDBNull(28)) u.headLevelVideos= reader.GetInt32(28);
                        if (!reader.IsDBNull(29)) u.headLevelTemplates = reader.GetInt32(29);
                        if (!reader.IsDBNull(30)) u.headLevelDatabase = reader.GetInt32(30);
                        if (!reader.IsDBNull(31)) u.headLevelTemplates1b = reader.GetInt32(31);
                        if (!reader.IsDBNull(32)) u.headLevel = reader.GetInt32(32);
                        if (!reader.IsDBNull(33)) u.bookingConfigurationNum = reader.GetInt32(33);
                        if (!reader.IsDBNull(34)) u.startingLevelCommands = reader.GetInt32(34);
                        if (!reader.IsDBNull(35)) u.startingLevelMD = reader.GetInt32(35);

                        // This must come after every column has been read, because it receives
                        // rightString from column 9. If that column was null, the constructor's
                        // value is passed instead.
                        u.R.chargeRights(u.rightString);
                        users.Add(u);
                    }
                    // The reader is closed before finally closes the connection it runs on.
                    reader.Close();
                    reader.Dispose();

                }
            }
            catch (Exception e)
            {
                // Unlike the write methods, the read failure is also sent to the debug log.
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("getTVTUserList: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
            return users;
        }
    
        /// <summary>
        /// Writes every editable field of user back to the users row whose Compteur matches.
        /// company_ID is not changed. When cannotSaveRights is true the method returns before any
        /// backend dispatch, so no backend receives the write.
        /// </summary>
        public void TVTUserUpdate(TVTUser user)
        {
            if (user.cannotSaveRights) {
                return;
            }

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    TVTUserUpdateCE(user);
                    return;
                case TVTACCESS.SQLSERVER:
                    TELREVEXUserUpdateSQL(user);
                    return;
            }

            OleDbConnection myConnection = null;

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Text fields use ? placeholders and numeric fields are inlined as quoted
                    // text. There are eleven placeholders, in the order Name, Password, param1 to
                    // param5, email, info, rightString and startingLevelTemplates1. The Add calls
                    // below follow exactly that order, since OleDb binds by position.
                    String SQL = "UPDATE users SET users.[Name]=?,users.[Password]=?,users.[param1]=?,users.[param2]=?,users.[param3]=?,users.[param4]=?,users.[param5]=?,";
                    SQL += "users.[Groupe]='" + user.Groupe.ToString() + "',";
                    SQL += "users.[email]=?,";
                    SQL += "users.[info]=?,";
                    SQL += "users.[flag]='" + user.flag.ToString() + "',";
                    SQL += "users.[startingLevel]='" + user.startingLevel.ToString() + "',";
                    SQL += "users.[rightString]=?,";
                    SQL += "users.[startingLevelDesigns]='" + user.startingLevelDesigns.ToString() + "',";
                    SQL += "users.[startingLevelCommands]='" + user.startingLevelCommands.ToString() + "',";
                    SQL += "users.[startingLevelVideos]='" + user.startingLevelVideos.ToString() + "',";
                    SQL += "users.[startingLevelGroups]='" + user.startingLevelGroups.ToString() + "',";
                    SQL += "users.[startingLevelDashboard]='" + user.startingLevelDashboard.ToString() + "',";
                    SQL += "users.[startingLevelMessage]='" + user.startingLevelMessage.ToString() + "',";
                    SQL += "users.[startingLevelTemplates]='" + user.startingLevelTemplates.ToString() + "',";
                    SQL += "users.[startingLevelDatabase]='" + user.startingLevelDatabase.ToString() + "',";
                    SQL += "users.[startingLevelMD]='" + user.startingLevelMD.ToString() + "',";
                    SQL += "users.[startingLevelTemplates1]=?,";
                    SQL += "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b.ToString() + "',";
                    SQL += "users.[Admin]='" + user.Admin.ToString() + "',";
                    SQL += "users.[dashboardNum]='" + user.dashboardNum.ToString() + "',";
                    SQL += "users.[referencedUser]='" + user.referencedUser.ToString() + "',";
                    SQL += "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum.ToString() + "',";
                    SQL += "users.[headLevelDesigns]='" + user.headLevelDesigns.ToString() + "',";
                    SQL += "users.[headLevelVideos]='" + user.headLevelVideos.ToString() + "',";
                    SQL += "users.[headLevelTemplates]='" + user.headLevelTemplates.ToString() + "',";
                    SQL += "users.[headLevelDatabase]='" + user.headLevelDatabase.ToString() + "',";
                    SQL += "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b.ToString() + "',";
                    // This is the last assignment, so it has no trailing comma before the WHERE
                    // clause.
                    SQL += "users.[headLevel]='" + user.headLevel.ToString() + "'";
                    // Compteur comes from column 0 of the read, or from the identity set by
                    // TVTUserAdd. If no row has that value the UPDATE affects zero rows and no
                    // error is recorded.
                    SQL += " WHERE ((users.Compteur)=" + user.Compteur.ToString() + ");";

                    OleDbCommand myCommand = new OleDbCommand(SQL);

                    myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;
                    // The five param strings are bound with size 4000, while the name, password
                    // and email use 50.
                    myCommand.Parameters.Add("@param1", OleDbType.Char, 4000).Value = user.param1;
                    myCommand.Parameters.Add("@param2", OleDbType.Char, 4000).Value = user.param2;
                    myCommand.Parameters.Add("@param3", OleDbType.Char, 4000).Value = user.param3;
                    myCommand.Parameters.Add("@param4", OleDbType.Char, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", OleDbType.Char, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;
                    // An empty or null rightString is stored as "" with a fixed size of 50.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                    }
                    else
                    {
                        // The size is (Length + 1) * 2, which always exceeds the string length. A
                        // 30-character rightString gives len 31 and size 62, so the value is not
                        // cut short by the declared size.
                        int len = user.rightString.Length; len++;
                        myCommand.Parameters.Add("@rightString", OleDbType.Char, len * 2).Value = user.rightString;
                    }
                    // This is the eleventh and last placeholder, and its Add comes last to match.
                    myCommand.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = user.startingLevelTemplates1;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The error is recorded but not logged here.
                this.error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes the users row with Compteur equal to id on a connection the caller has already
        /// opened. It does not open, close or catch anything, so the caller owns the connection and
        /// must handle exceptions. DELETE * FROM is the Access/Jet form of DELETE.
        /// </summary>
        public void TVTUserDelete1(ref OleDbConnection myConnection, int id)
        {

            String SQL = "DELETE * FROM users WHERE (((users.Compteur)=" + id.ToString() + "));";


            OleDbCommand myCommand = new OleDbCommand(SQL);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a write connection and passes it to TVTUserDelete1 for the OleDb backend; the CE
        /// and SQL Server backends use their own delete methods.
        /// </summary>
        public void TVTUserDelete(int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    TVTUserDeleteCE(id);
                    return; 
                case TVTACCESS.SQLSERVER:
                    TELREVEXUserDeleteSQL(id);
                    return;
            }

            OleDbConnection myConnection = null;

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Any exception thrown inside TVTUserDelete1 lands in this method's catch, so
                    // the error field is set here.
                    TVTUserDelete1(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }



        /// <summary>
        /// Inserts a new users row for company_ID, which is taken from the argument rather than
        /// from user.company_ID. It then stores the generated key into user.Compteur. param1 to
        /// param5 are not part of this insert.
        /// </summary>
        public void TVTUserAdd(TVTUser user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    TVTUserAddCE(user, company_ID);
                    return; 
                case TVTACCESS.SQLSERVER:
                    TVTUserAddSQL(user, company_ID);
                    return;
            }

            OleDbConnection myConnection = null;

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Thirty columns are listed, and the thirty values built below follow the same
                    // order. The six ? placeholders are Name, Password, email, info, rightString
                    // and startingLevelTemplates1, and the Add calls below bind them in that
                    // order.
                    String SQL = "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]) VALUES (";
                    SQL += "?,";
                    SQL += "?,";
                    SQL += "'" + user.Groupe.ToString() + "',";
                    SQL += "?,";
                    SQL += "?,";
                    SQL += "'" + company_ID.ToString() + "',";
                    SQL += "'" + user.flag.ToString() + "',";
                    SQL += "'" + user.startingLevel.ToString() + "',";
                    SQL += "?,";
                    SQL += "'" + user.startingLevelDesigns.ToString() + "',";
                    SQL += "'" + user.startingLevelCommands.ToString() + "',";
                    SQL += "'" + user.startingLevelVideos.ToString() + "',";
                    SQL += "'" + user.startingLevelGroups.ToString() + "',";
                    SQL += "'" + user.startingLevelDashboard.ToString() + "',";
                    SQL += "'" + user.startingLevelMessage.ToString() + "',";
                    SQL += "'" + user.startingLevelTemplates.ToString() + "',";
                    SQL += "'" + user.startingLevelDatabase.ToString() + "',";
                    SQL += "'" + user.startingLevelMD.ToString() + "',";
                    SQL += "?,";
                    SQL += "'" + user.startingLevelTemplates1b.ToString() + "',";
                    SQL += "'" + user.Admin.ToString() + "',";
                    SQL += "'" + user.dashboardNum.ToString() + "',";
                    SQL += "'" + user.referencedUser.ToString() + "',";
                    SQL += "'" + user.bookingConfigurationNum.ToString() + "',";
                    SQL += "'" + user.headLevelDesigns.ToString() + "',";
                    SQL += "'" + user.headLevelVideos.ToString() + "',";
                    SQL += "'" + user.headLevelTemplates.ToString() + "',";
                    SQL += "'" + user.headLevelDatabase.ToString() + "',";
                    SQL += "'" + user.headLevelTemplates1b.ToString() + "',";
                    SQL += "'" + user.headLevel.ToString() + "');";

                    // Logged before the null replacement, so a null name logs as an empty suffix.
                    TVT.AjouteDebug("TVTUserAdd:" + user.Name);

                    // The replacement is made on the caller's object, so user.Name and
                    // user.Password are "" rather than null after the call returns.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";


                    OleDbCommand myCommand = new OleDbCommand(SQL);
                    myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", OleDbType.Char, 50).Value = user.Password;
                    myCommand.Parameters.Add("@email", OleDbType.Char, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", OleDbType.Char, 512).Value = user.info;
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", OleDbType.Char, 50).Value = "";
                    }
                    else
                    {
                        // The parameter size follows the same (Length + 1) * 2 rule as in the
                        // update: a 10-character string is bound with size 22.
                        int len = user.rightString.Length; len++;
                        myCommand.Parameters.Add("@rightString", OleDbType.Char, len*2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", OleDbType.Char, 255).Value = user.startingLevelTemplates1;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection right after the insert, so it
                    // yields the key generated by that insert. Moving it to another connection, or
                    // after another insert, would return a different value.
                    SQL = "Select @@Identity";
                    myCommand.CommandText = SQL;
                    // The unboxing cast requires the scalar to be a boxed Int32. Otherwise it
                    // throws into the catch, leaving the row inserted but Compteur unchanged.
                    user.Compteur = (int)myCommand.ExecuteScalar();
                    myCommand.Dispose();

                }
            }
            catch (Exception e)
            {
                // The error is both stored and logged, so a failed insert is visible in the debug
                // trace.
                this.error = e.Message;
                TVT.AjouteDebug("TVTUserAdd: error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }


        /// <summary>
        /// Looks up one room for the SQL Server backend only, using the first element returned by
        /// getRoomSQL(id, 1). company_ID is not used. The CE backend and any other backend get
        /// null.
        /// </summary>
        public Room findRoom(int company_ID, int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return null;
                case TVTACCESS.SQLSERVER:
                    List<Room> rooms = getRoomSQL(id, 1);
                    // A null or empty result gives null, so callers must check the return value.
                    if (rooms != null && rooms.Count > 0)
                    {
                        return rooms[0];
                    }

                    return null;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as findRoom: only SQL Server answers, through getBatimentSQL(id, 1). All
        /// other cases return null.
        /// </summary>
        public Batiment findBatiment(int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return null;
                case TVTACCESS.SQLSERVER:
                    List<Batiment> batis = getBatimentSQL(id, 1);
                    if (batis != null && batis.Count > 0)
                    {
                        return batis[0];
                    }

                    return null;
            }

            return null;
        }

        /// <summary>
        /// Forwards to the SQL Server method only. For CE and for any other backend, the call does
        /// nothing.
        /// </summary>
        public void BatimentUpdateUbeeLastModified(int id, int com)
        {

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return;

                case TVTACCESS.SQLSERVER:
                    BatimentUpdateUbeeLastModifiedSQL(id, com);
                    return;
            }
        }

        /// <summary>
        /// Same forwarding rule as above: SQL Server does the work and every other backend ignores
        /// the call.
        /// </summary>
        public void IPX800UpdateLastModified(int id, int com)
        {

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return;

                case TVTACCESS.SQLSERVER:
                    IPX800UpdateLastModifiedSQL(id, com);
                    return;
            }
        }

        /// <summary>
        /// The four values go unchanged to the SQL Server method. Other backends drop them
        /// silently.
        /// </summary>
        public void IPX800ValsLastModified(int id, int i1, int i2, int o1, int o2)
        {

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return;

                case TVTACCESS.SQLSERVER:
                    IPX800ValsLastModifiedSQL(id, i1, i2, o1, o2);
                    return;
            }
        }

        /// <summary>
        /// The CE backend receives only company_ID and ignores id. SQL Server receives both. Any
        /// other backend gets null, so callers must not assume a list.
        /// </summary>
        public List<TVTBookingElt> getTVTRoomBookingElts(int company_ID, int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getTELREVEXRoomBookingEltsCE(company_ID);
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXRoomBookingEltsSQL(company_ID, id);
            }

            return null;
        }


        /// <summary>
        /// The booking element is written only on SQL Server; for CE and other backends the call is
        /// a no-op.
        /// </summary>
        public void TVTBookingUpdate(TVTBookingElt user, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return;
                case TVTACCESS.SQLSERVER:
                    TELREVEXBookingUpdateSQL(user, company_ID);
                    return;
            }
        }


        /// <summary>
        /// mode defaults to 0 and reaches only the SQL Server call; CE is queried by bookingElt
        /// alone. Other backends get null.
        /// </summary>
        public List<Batiment> getBatiments(int bookingElt, int mode = 0)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getBatimentCE(bookingElt);
                case TVTACCESS.SQLSERVER:
                    return getBatimentSQL(bookingElt, mode);
            }

            return null;
        }

        /// <summary>
        /// Only SQL Server deletes anything; other backends return without effect.
        /// </summary>
        public void TVTBookingDelete(int bookingElt)
        {

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return;
                case TVTACCESS.SQLSERVER:
                    TELREVEXBookingDeleteSQL(bookingElt);
                    return;
            }
        }



        /// <summary>
        /// Returns the items of one dashboard, sorted by their order column. It follows the same
        /// read pattern as getTVTUserList: read connection string, a list created before the try,
        /// and an empty or partial list on failure.
        /// </summary>
        public List<TVTDashboardItem> getTVTDashboardItemList(int dashboard)
        {

            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return getTVTDashboardItemListCE(dashboard);
                case TVTACCESS.SQLSERVER:
                    return getTELREVEXDashboardItemListSQL(dashboard);
            }


            List<TVTDashboardItem> users = new List<TVTDashboardItem>();

            OleDbConnection myConnection = null ;

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // dashboard is an int, so it is written into the condition as a plain number,
                    // for example ((ApplicationItems.dashboard)=3).
                    String SQL = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order;";

                    OleDbCommand myCommand = new OleDbCommand(SQL);
                    myCommand.Connection = myConnection;

                    OleDbDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTDashboardItem u = new TVTDashboardItem();

                        // There are eleven columns, read by ordinal 0 to 10. Column 0 fills
                        // compteur, which the update below uses as its row key.
                        if (!reader.IsDBNull(0)) u.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) u.dashboard = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) u.type = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) u.mid = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) u.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) u.name = reader.GetString(5);
                        if (!reader.IsDBNull(6)) u.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) u.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) u.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) u.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) u.Param5 = reader.GetString(10);
                        // Items are added as read, with no further processing, unlike the rights
                        // step done for users.
                        users.Add(u);
                    }
                    reader.Close();
                    reader.Dispose();

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
            return users;
        }

        /// <summary>
        /// Updates the name, type, mid, order and Param1 to Param5 fields of the ApplicationItems
        /// row whose Compteur equals user.compteur. The dashboard column is left unchanged, so an
        /// item cannot move between dashboards here.
        /// </summary>
        public void TVTDashboardItemsUpdate(TVTDashboardItem user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    TVTDashboardItemsUpdateCE(user);
                    return; 
                case TVTACCESS.SQLSERVER:
                    TELREVEXDashboardItemsUpdateSQL(user);
                    return;
            }

            OleDbConnection myConnection = null;

            int startingTicks = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // There are six placeholders: name, then Param1 to Param5. type, mid and order
                    // are inlined as quoted numbers, and the Add calls below keep the placeholder
                    // order.
                    String SQL = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                    SQL += ",ApplicationItems.[type]='" + user.type.ToString() + "'";
                    SQL += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                    SQL += ",ApplicationItems.[order]='" + user.order.ToString() + "'";
                    SQL += ",ApplicationItems.[Param1]=?";
                    SQL += ",ApplicationItems.[Param2]=?";
                    SQL += ",ApplicationItems.[Param3]=?";
                    SQL += ",ApplicationItems.[Param4]=?";
                    SQL += ",ApplicationItems.[Param5]=?";

                    SQL += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";

                    // The whole statement is logged, but placeholders show only as ?, so the bound
                    // text values do not appear in the log.
                    TVT.AjouteDebug("TVTDashboardItem:" + SQL);
                    OleDbCommand myCommand = new OleDbCommand(SQL);

                    // The name is bound with size 255 here, while user names above use 50.
                    myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The failure is stored in error but not logged.
                this.error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int stopingTicks = Environment.TickCount & Int32.MaxValue;
                stopingTicks -= startingTicks;
                // The log label differs from the method name; searching the trace for
                // "TVTDashboardUpdate" finds these timings.
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + stopingTicks.ToString() + "ms");
            }
        }
    }
}
