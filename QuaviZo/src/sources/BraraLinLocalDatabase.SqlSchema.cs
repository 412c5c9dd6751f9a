/*
 * Brings the SQL Server schema behind this class up to the version held in QuaviZoVersion, working
 * through one open SqlConnection that is passed by reference but never reassigned here. Each call
 * first blanks the name of some MediaItems rows. It then reads the first row of databaseVersion,
 * inserting a row holding 0 when the table is empty, to decide whether the upgrade pass runs. The
 * pass is a fixed, ordered list: the five Ensure helpers, clearing bufMemo1 in the two options
 * tables, createTableSQL and createFieldSQL calls table by table, default constraints and indexes
 * for RecordSetCache, the Sequences index and its TicketID seed, the UserSessionCache and
 * RefreshTokens indexes, and last the write of QuaviZoVersion back to databaseVersion. Apart from
 * the database, the method directly assigns only the class's error member and logs through
 * AjouteDebugSQL.
 */
using System;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// GET THE DATABASE VERSION
        /// </summary>
        /// <param name="myConnection"></param>
        /// <param name="force"></param>
        public void updateDatabaseDefinitionSQL(ref SqlConnection myConnection, bool force)
        {
            // Runs on every call. The two MediaItems clean-ups always execute. The schema pass
            // runs only when the stored version is below QuaviZoVersion, when the version table
            // is empty, or when force is true. The version row is set to 243 only after the last
            // schema step. If a step throws, the stored version stays below 243, so the next call
            // runs the pass again. Nothing is rethrown:
            // any exception ends the method, is logged, and its message is left in error.
            try
            {
                // This is the first of two statements that blank the name column of MediaItems
                // rows at level 0 whose dirType is 1. This one takes type 1 and the next takes
                // type 0, so rows with any other type value keep their name. Both run before the
                // version row is read, so an exception here jumps straight to the catch block: on
                // that call there is no version check and no schema step.
                string mySQL = "UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=1 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                // The command is built without a connection, and myConnection is attached
                // afterwards. myConnection must already be open, because
                // SqlCommand.ExecuteNonQuery throws on a closed connection. Most single statements
                // below repeat the same sequence: build, attach, execute, then dispose before the
                // myCommand variable is reused for the next statement.
                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Same filter as the previous statement, with type 0. Together the two updates
                // cover rows with type 0 or 1, dirType 1 and level 0. Running them again on a
                // later call sets names that are already empty, so only matching rows added since
                // the previous call actually change.
                mySQL = "UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=0 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // SELECT * fetches every column of databaseVersion, but reader.Read is called only
                // once below, so only the first returned row is examined. Without ORDER BY, SQL
                // Server does not fix which row comes first when the table holds several.
                mySQL = "SELECT * FROM databaseVersion;";
                myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                // QuaviZoVersion is the target schema version. It is compared with the stored
                // value in the branch below and written back as the pass's last step. Raising it,
                // say to 244, after adding a createFieldSQL call makes every database that stores
                // 243 run the pass once more and then store 244.
                int QuaviZoVersion = 243; // QuaviZoVersion

                // databaseVersion starts at 0 and changes only when the first row holds a non-NULL
                // value. Because 0 is below any positive QuaviZoVersion, every path that leaves it
                // at 0 ends in the pass. updatedDatabaseDefinition is a 0/1 flag that either
                // branch sets to 1 once it decides the pass must run.
                int databaseVersion = 0;
                int updatedDatabaseDefinition = 0;
                // ExecuteReader opens a data reader on myConnection. SqlClient allows only one
                // open reader per connection unless multiple active result sets are enabled, so
                // both branches close the reader before any other command is executed on this
                // connection.
                SqlDataReader reader = myCommand.ExecuteReader();
                // Read returns true when databaseVersion has at least one row. With a stored 242
                // and force false, the pass runs. With a stored 243 and force false, it is skipped
                // and the call ends after the two MediaItems updates. With a stored 243 and force
                // true, it runs anyway.
                if (reader.Read())
                {
                    // record found
                    string name;

                    name = reader["version"].ToString();
                    // The version is read by ordinal 1, not by the name "version", so it depends
                    // on the column order that SELECT * returns from databaseVersion. A NULL there
                    // leaves databaseVersion at 0, which is below QuaviZoVersion and so triggers
                    // the full pass.
                    if (!reader.IsDBNull(1))
                        databaseVersion = reader.GetInt32(1);
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();

                    // force overrides the comparison in both directions. A stored value above
                    // QuaviZoVersion, say 250, skips the pass when force is false. When force is
                    // true the pass runs, and its last step writes 243 over the 250.
                    if ((databaseVersion < QuaviZoVersion) || force)
                    {
                        updatedDatabaseDefinition = 1;
                    }
                }
                else
                {
                    // Empty databaseVersion table: a row holding 0 is inserted and the full pass
                    // runs; the current version is written at its end. databaseVersion stays 0,
                    // and the log line shows 0.
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();

                    // The INSERT names only the version column and binds databaseVersion, still 0
                    // here, as a typed Int parameter. The UPDATE at the end of a successful pass
                    // overwrites this new row with QuaviZoVersion, so a first run on an empty
                    // table ends with the one inserted row holding 243.
                    mySQL = "INSERT INTO databaseVersion([version]) VALUES (@version);";
                    myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = databaseVersion;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // No comparison is made on this branch: an empty version table always leads to
                    // the pass, whatever the value of force.
                    updatedDatabaseDefinition = 1;
                }

                // Everything from here down to the version UPDATE runs only when the flag is set.
                // The steps execute one after another on the same connection, and this method
                // starts no transaction. A throw part-way therefore leaves in place whatever
                // earlier steps did, and the remaining steps wait for the next pass.
                if (updatedDatabaseDefinition == 1)
                {
                      // The log line records both numbers before anything changes, for example
                      // "updatedDatabaseDefinitionSQL QuaviZoVersion=243 databaseVersion = 242". A
                      // forced pass on an up-to-date database logs 243 for both.
                      AjouteDebugSQL("updateDatabaseDefinitionSQL QuaviZoVersion=" + QuaviZoVersion.ToString() + " databaseVersion = " + databaseVersion.ToString());
                           // The five Ensure calls take no arguments, so unlike the create helpers
                           // below they are not handed myConnection. They run first in the pass.
                           // An exception from any of them ends the pass before bufMemo1 is
                           // cleared or any table step runs.
                           EnsureStoredProcedureExists();
                           EnsureLevelIndexExists();
                           EnsureFindDuplicateMediaItemsProcedureExists();
                           EnsureGetFullScheduleLevelNameProcedureExists();
                           EnsureGetScheduleLevelIdFromPathProcedureExists();

                      // The UPDATE has no WHERE, so it clears bufMemo1 on every row of
                      // mainOptions, binding an empty string to an NVarChar(255) parameter instead
                      // of writing a literal. It runs only during a pass, so an up-to-date
                      // database keeps its bufMemo1 values across calls.
                      mySQL = "UPDATE mainOptions SET mainOptions.[bufMemo1]=@bufMemo1;";
                      myCommand = new SqlCommand(mySQL);
                      myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                      myCommand.Connection = myConnection;
                      myCommand.ExecuteNonQuery();
                      myCommand.Dispose();

                    // The same clearing is applied to usersOptions, again on every row. Together
                    // with the statement above, both options tables are cleared on each pass,
                    // forced passes included.
                    mySQL = "UPDATE usersOptions SET usersOptions.[bufMemo1]=@bufMemo1;";
                    myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                      // From here the pass is a fixed list. Each createTableSQL call is followed
                      // by createFieldSQL calls that give the table, a column name and the SQL
                      // type text. The second argument to createTableSQL is 'compteur' for most
                      // tables, 'Id' for RecordSetCache and 'id' for RefreshTokens. The whole list
                      // is replayed on every pass, so these helpers are called again for tables
                      // and columns that earlier passes already reached.
                      createTableSQL(ref myConnection, "userProfiles", "compteur");
                      createFieldSQL(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

                      // In Serveurs, the column "Last Connexion" is the only column name in this
                      // list that contains a space. It is passed exactly as written, like every
                      // other name here.
                      createTableSQL(ref myConnection, "Serveurs", "compteur");
                      createFieldSQL(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "Problem", "INT");

                      // This method never calls createTableSQL for Companies, so only a column is
                      // added to it here. The same holds for users, MediaItems, jobs,
                      // ScheduleLevels, ScheduleGroups, Schedules and ScheduleElementItems further
                      // down.
                      createFieldSQL(ref myConnection, "Companies", "key1", "INT");

                      // Applications and MMessages below receive the same ten columns in the same
                      // order. Param1 to Param5 are NVARCHAR(4000), while name and Bdds are
                      // NVARCHAR(255). A column added to one of them has to be added to the other
                      // separately, since nothing here ties the two lists together.
                      createTableSQL(ref myConnection, "Applications", "compteur");
                      createFieldSQL(ref myConnection, "Applications", "company_ID", "INT");
                      createFieldSQL(ref myConnection, "Applications", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Applications", "Bdds", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Applications", "Level", "INT");
                      createFieldSQL(ref myConnection, "Applications", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Applications", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Applications", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Applications", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Applications", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Applications", "dirType", "INT");

                      // ApplicationItems and MMessageItems share ten columns in the same order.
                      // MMessageItems has one more, the DATETIME column dt, so the two lists are
                      // not interchangeable.
                      createTableSQL(ref myConnection, "ApplicationItems", "compteur");
                      createFieldSQL(ref myConnection, "ApplicationItems", "dashboard", "INT");
                      createFieldSQL(ref myConnection, "ApplicationItems", "type1", "INT");
                      createFieldSQL(ref myConnection, "ApplicationItems", "mid", "INT");
                      createFieldSQL(ref myConnection, "ApplicationItems", "order1", "INT");
                      createFieldSQL(ref myConnection, "ApplicationItems", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "ApplicationItems", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ApplicationItems", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ApplicationItems", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ApplicationItems", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ApplicationItems", "Param5", "NVARCHAR(4000)");

                      createTableSQL(ref myConnection, "MMessages", "compteur");
                      createFieldSQL(ref myConnection, "MMessages", "company_ID", "INT");
                      createFieldSQL(ref myConnection, "MMessages", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "MMessages", "Bdds", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "MMessages", "Level", "INT");
                      createFieldSQL(ref myConnection, "MMessages", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessages", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessages", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessages", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessages", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessages", "dirType", "INT");

                      createTableSQL(ref myConnection, "MMessageItems", "compteur");
                      createFieldSQL(ref myConnection, "MMessageItems", "dashboard", "INT");
                      createFieldSQL(ref myConnection, "MMessageItems", "type1", "INT");
                      createFieldSQL(ref myConnection, "MMessageItems", "mid", "INT");
                      createFieldSQL(ref myConnection, "MMessageItems", "order1", "INT");
                      createFieldSQL(ref myConnection, "MMessageItems", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "MMessageItems", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessageItems", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessageItems", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessageItems", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessageItems", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "MMessageItems", "dt", "DATETIME");

                      // The Languages column "Default", like "order" in Room and Floors and "user"
                      // in jobs, bookingElt and Room, is a reserved word in T-SQL. These names are
                      // passed as they stand. The statements written out in full in this method
                      // bracket their column names, as in [version] and [level].
                      createTableSQL(ref myConnection, "Languages", "compteur");
                      createFieldSQL(ref myConnection, "Languages", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Languages", "Default", "INT");
                      createFieldSQL(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Languages", "order1", "INT");

                      // users receives 32 columns in this pass, more than any other table that the
                      // method does not create itself. Its text parameters are named param1 to
                      // param8 in lower case, unlike the Param columns elsewhere. param1 to param5
                      // come first and param6 to param8 later, all NVARCHAR(4000).
                      createFieldSQL(ref myConnection, "users", "flag", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "users", "Admin", "INT");
                      createFieldSQL(ref myConnection, "users", "referencedUser", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelDatabase", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelTemplates1b", "INT");

                      createFieldSQL(ref myConnection, "users", "dashboardNum", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelDashboard", "INT");

                      createFieldSQL(ref myConnection, "users", "startingLevelMessage", "INT");

                      createFieldSQL(ref myConnection, "users", "param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "headLevelDesigns", "INT");
                      createFieldSQL(ref myConnection, "users", "headLevelVideos", "INT");
                      createFieldSQL(ref myConnection, "users", "headLevelTemplates", "INT");
                      createFieldSQL(ref myConnection, "users", "headLevelDatabase", "INT");
                      createFieldSQL(ref myConnection, "users", "headLevelTemplates1b", "INT");
                      createFieldSQL(ref myConnection, "users", "headLevel", "INT");
                      createFieldSQL(ref myConnection, "users", "bookingConfigurationNum", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelCommands", "INT");
                      createFieldSQL(ref myConnection, "users", "startingLevelMD", "INT");
                      createFieldSQL(ref myConnection, "users", "param6", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param7", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "param8", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "users", "userType", "INT");
                      createFieldSQL(ref myConnection, "users", "var1", "INT");
                      createFieldSQL(ref myConnection, "users", "var2", "INT");
                      createFieldSQL(ref myConnection, "users", "NameForSearch", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "users", "fullName", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "users", "AIApiKey", "NVARCHAR(255)");

                      // scheduledJobs has four DATETIME columns (beginDate, endDate, jobDate and
                      // lastExecuted) alongside the same Param1 to Param5 block of NVARCHAR(4000)
                      // used by many tables in this pass.
                      createTableSQL(ref myConnection, "scheduledJobs", "compteur");
                      createFieldSQL(ref myConnection, "scheduledJobs", "company_ID", "INT");
                      createFieldSQL(ref myConnection, "scheduledJobs", "level", "INT");
                      createFieldSQL(ref myConnection, "scheduledJobs", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "scheduledJobs", "type", "INT");
                      createFieldSQL(ref myConnection, "scheduledJobs", "recurType", "INT");
                      createFieldSQL(ref myConnection, "scheduledJobs", "recurInterval", "INT");
                      createFieldSQL(ref myConnection, "scheduledJobs", "beginDate", "DATETIME");
                      createFieldSQL(ref myConnection, "scheduledJobs", "endDate", "DATETIME");
                      createFieldSQL(ref myConnection, "scheduledJobs", "jobDate", "DATETIME");
                      createFieldSQL(ref myConnection, "scheduledJobs", "lastExecuted", "DATETIME");
                      createFieldSQL(ref myConnection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "scheduledJobs", "Param5", "NVARCHAR(4000)");

                      // Param6 and canvaId on MediaItems use the SQL type text, which carries no
                      // length in the type string, while the other added MediaItems columns are
                      // INT or NVARCHAR(255). The name column that the two updates at the start of
                      // the method write to is not among those added here.
                      createFieldSQL(ref myConnection, "MediaItems", "encoded", "INT");
                      createFieldSQL(ref myConnection, "MediaItems", "masterLevel", "INT");
                      createFieldSQL(ref myConnection, "MediaItems", "Param6", "text");
                      createFieldSQL(ref myConnection, "MediaItems", "canvaId", "text");
                      createFieldSQL(ref myConnection, "MediaItems", "createdBy", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "MediaItems", "lastModifiedBy", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "MediaItems", "nameForSearch", "NVARCHAR(255)");

                      // jobs gets a single column here. The name user is a reserved word in T-SQL
                      // and is passed as it stands.
                      createFieldSQL(ref myConnection, "jobs", "user", "NVARCHAR(255)");

                      // Licences has only Param1 to Param3, not the usual five.
                      createTableSQL(ref myConnection, "Licences", "compteur");
                      createFieldSQL(ref myConnection, "Licences", "Level", "INT");
                      createFieldSQL(ref myConnection, "Licences", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");

                      // ScheduleLevels receives three columns. FlagsWA, as INT, is also added to
                      // ScheduleElementItems further down, so the two tables carry a column of the
                      // same name and type.
                      createFieldSQL(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ScheduleLevels", "masterLevel", "INT");
                      createFieldSQL(ref myConnection, "ScheduleLevels", "FlagsWA", "INT");

                      // bookingElt receives 23 columns. Most text columns are NVARCHAR(255),
                      // Description and Param1 to Param5 are NVARCHAR(4000), and Param6 is text,
                      // the same split as Param6 on MediaItems and Room.
                      createTableSQL(ref myConnection, "bookingElt", "compteur");
                      createFieldSQL(ref myConnection, "bookingElt", "company_ID", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "filename", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "mode", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "mode1", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "Description", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "nbreJours", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "nbreJours1", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "url", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "user", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "password", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "logoID", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "logo", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "calendarNum", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "TELREVEXKeyID", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "TELREVEXKeyRoomListG", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "bookingElt", "Flags1", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "Flags2", "INT");
                      createFieldSQL(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "bookingElt", "Param6", "text");


                      // Site has an INT column named bookingElt, the same name as the table
                      // created just above. Nothing in this method declares a foreign key or any
                      // other link between them.
                      createTableSQL(ref myConnection, "Site", "compteur");
                      createFieldSQL(ref myConnection, "Site", "bookingElt", "INT");
                      createFieldSQL(ref myConnection, "Site", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Site", "Description", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Site", "Flags1", "INT");
                      createFieldSQL(ref myConnection, "Site", "Flags2", "INT");
                      createFieldSQL(ref myConnection, "Site", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Site", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Site", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Site", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Site", "Param5", "NVARCHAR(4000)");

                      // These four Site columns come after its Param block. Three of them are
                      // DATETIME and one is INT.
                      createFieldSQL(ref myConnection, "Site", "capteurLastModified", "DATETIME");
                      createFieldSQL(ref myConnection, "Site", "ubeeState", "INT");
                      createFieldSQL(ref myConnection, "Site", "ubeeStateLastModified", "DATETIME");
                      createFieldSQL(ref myConnection, "Site", "lastModifiedEvent", "DATETIME");


                      // IPX800 follows the common layout of name, Description, Flags1, Flags2 and
                      // Param1 to Param5, plus state columns. The column names intput1 and intput2
                      // are passed as written. Any code reading them has to use that exact
                      // spelling.
                      createTableSQL(ref myConnection, "IPX800", "compteur");
                      createFieldSQL(ref myConnection, "IPX800", "batimentId", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "IPX800", "Description", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "Flags1", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "Flags2", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "IPX800", "state", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "stateLastModified", "DATETIME");

                      // These five IPX800 columns are added after the table's state pair. All four
                      // counters are INT and the timestamp is DATETIME.
                      createFieldSQL(ref myConnection, "IPX800", "output1", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "output2", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "intput1", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "intput2", "INT");
                      createFieldSQL(ref myConnection, "IPX800", "valslastModified", "DATETIME");

                      // Room receives 28 columns, the longest list among the tables created before
                      // the event tables. "order" and "user" are T-SQL reserved words, passed as
                      // they stand. Param1 to Param5 are NVARCHAR(4000) and Param6 is text.
                      createTableSQL(ref myConnection, "Room", "compteur");
                      createFieldSQL(ref myConnection, "Room", "site", "INT");
                      createFieldSQL(ref myConnection, "Room", "name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "Description", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "calendarName", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "calendarID", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "user", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "password", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "type", "INT");
                      createFieldSQL(ref myConnection, "Room", "capacity", "INT");
                      createFieldSQL(ref myConnection, "Room", "Flags1", "INT");
                      createFieldSQL(ref myConnection, "Room", "Flags2", "INT");
                      createFieldSQL(ref myConnection, "Room", "logoID", "INT");
                      createFieldSQL(ref myConnection, "Room", "logo", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "mid", "INT");
                      createFieldSQL(ref myConnection, "Room", "order", "INT");
                      createFieldSQL(ref myConnection, "Room", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "Room", "lastStat", "DATETIME");
                      createFieldSQL(ref myConnection, "Room", "lastError", "DATETIME");
                      createFieldSQL(ref myConnection, "Room", "signageName", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Room", "Param6", "text");
                      createFieldSQL(ref myConnection, "Room", "occupied", "INT");
                      createFieldSQL(ref myConnection, "Room", "lastModifiedEvent", "DATETIME");
                      createFieldSQL(ref myConnection, "Room", "clign", "INT");
                      createFieldSQL(ref myConnection, "Room", "clign1", "INT");


                      // roomStats stores evId as NVARCHAR(4000). RoomEvents and RoomTVToolsEvents
                      // use the same size for eventId, while RoomBraraLinEventsRecur stores
                      // eventId as INT, so values cannot be copied between those columns without
                      // conversion.
                      createTableSQL(ref myConnection, "roomStats", "compteur");
                      createFieldSQL(ref myConnection, "roomStats", "roomID", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "startDate", "DATETIME");
                      createFieldSQL(ref myConnection, "roomStats", "endDate", "DATETIME");
                      createFieldSQL(ref myConnection, "roomStats", "hdeb", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "hfin", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "jour", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "jourM", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "title", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "roomStats", "author", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "roomStats", "authorId", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "batId", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "solId", "INT");
                      createFieldSQL(ref myConnection, "roomStats", "evId", "NVARCHAR(4000)");

                    // capteurs mixes identifiers (IEEE as NVARCHAR(255), batID, roomID, ipx800ID
                    // and ipx800Port as INT) with reading and timestamp pairs such as occupancy
                    // and occupancyDate. None of these references is declared as a constraint
                    // here.
                    createTableSQL(ref myConnection, "capteurs", "compteur");
                    createFieldSQL(ref myConnection, "capteurs", "IEEE", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "capteurs", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "capteurs", "batID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "roomID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "bat", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "batDate", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "occupancy", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "occupancyDate", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "lastMessage", "DATETIME");
                    createFieldSQL(ref myConnection, "capteurs", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "capteurs", "flags", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "ctype", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "ipx800ID", "INT");
                    createFieldSQL(ref myConnection, "capteurs", "ipx800Port", "INT");

                    // Floors stores planName, planName2 and planMask as NVARCHAR(512), next to INT
                    // planID, planID2 and planID3. lastModified is the one DATETIME column.
                    createTableSQL(ref myConnection, "Floors", "compteur");
                    createFieldSQL(ref myConnection, "Floors", "idBat", "INT");
                    createFieldSQL(ref myConnection, "Floors", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Floors", "description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "order", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planID", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Floors", "planName2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID2", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planMask", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID3", "INT");
                    createFieldSQL(ref myConnection, "Floors", "lastModified", "DATETIME");

                    // CCFUniteNotables and CCFUniteNotables2 get the same six columns.
                    // CCFUniteNotables3 and CCFUniteNotables4 add a seventh, myorder, so only the
                    // last two can be sorted by that column.
                    createTableSQL(ref myConnection, "CCFUniteNotables", "compteur");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "unite", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "Objet", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "Color", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables", "styleText", "INT");

                      createTableSQL(ref myConnection, "CCFUniteNotables2", "compteur");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "unite", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "Objet", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "Color", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables2", "styleText", "INT");

                      createTableSQL(ref myConnection, "CCFUniteNotables3", "compteur");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "unite", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "Objet", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "Color", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "styleText", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables3", "myorder", "INT");

                      createTableSQL(ref myConnection, "CCFUniteNotables4", "compteur");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "unite", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "Objet", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "Color", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "styleText", "INT");
                      createFieldSQL(ref myConnection, "CCFUniteNotables4", "myorder", "INT");

                      // CCF is created with a single added column, dt, besides the 'compteur'
                      // passed to createTableSQL.
                      createTableSQL(ref myConnection, "CCF", "compteur");
                      createFieldSQL(ref myConnection, "CCF", "dt", "DATETIME");

                      // GCMSites holds only text columns, NVARCHAR(255) or NVARCHAR(4000).
                      // GCMSiteUsers below pairs idSite with idUser as two INT columns and
                      // declares no uniqueness, so the same pair can be stored twice.
                      createTableSQL(ref myConnection, "GCMSites", "compteur");
                      createFieldSQL(ref myConnection, "GCMSites", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "Centre", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "Designation", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "Centre1", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "fermetures", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "GCMSites", "jour", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "specialite", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "GCMSites", "horaire", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "GCMSites", "telephone", "NVARCHAR(255)");

                      createTableSQL(ref myConnection, "GCMSiteUsers", "compteur");
                      createFieldSQL(ref myConnection, "GCMSiteUsers", "idSite", "INT");
                      createFieldSQL(ref myConnection, "GCMSiteUsers", "idUser", "INT");

                      // ressourcesTELREVEX and ressourcesMess share Type, Name and Param1 to
                      // Param5 at the same sizes. ressourcesTELREVEX adds owner and Flags columns,
                      // and ressourcesMess adds room, building and category ids plus the DATETIME
                      // dt.
                      createTableSQL(ref myConnection, "ressourcesTELREVEX", "compteur");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "ownerId", "INT");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "ownerType", "INT");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Type", "INT");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesTELREVEX", "Flags", "INT");

                      createTableSQL(ref myConnection, "ressourcesMess", "compteur");
                      createFieldSQL(ref myConnection, "ressourcesMess", "idRoom", "INT");
                      createFieldSQL(ref myConnection, "ressourcesMess", "idBat", "INT");
                      createFieldSQL(ref myConnection, "ressourcesMess", "idBElt", "INT");
                      createFieldSQL(ref myConnection, "ressourcesMess", "categorie", "INT");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Type", "INT");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Name", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Param4", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "Param5", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ressourcesMess", "dt", "DATETIME");

                      // logs and logsStats further down keep Param1 and Param2 at NVARCHAR(512),
                      // smaller than the NVARCHAR(4000) used for Param columns in most other
                      // tables.
                      createTableSQL(ref myConnection, "logs", "compteur");
                      createFieldSQL(ref myConnection, "logs", "type", "INT");
                      createFieldSQL(ref myConnection, "logs", "idElt", "INT");
                      createFieldSQL(ref myConnection, "logs", "idUser", "INT");
                      createFieldSQL(ref myConnection, "logs", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "logs", "Param1", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "logs", "Param2", "NVARCHAR(512)");

                      // These three tables are not created by this method; they only gain a column
                      // each. ScheduleGroups uses lastModified and Schedules uses
                      // lastModifiedDate, so the timestamp names differ between them.
                      createFieldSQL(ref myConnection, "ScheduleGroups", "lastModified", "DATETIME");
                      createFieldSQL(ref myConnection, "Schedules", "lastModifiedDate", "DATETIME");

                      createFieldSQL(ref myConnection, "ScheduleElementItems", "FlagsWA", "INT");
                      // databaseValidation pairs INT ids (databaseId, databaseLevelId, recordId)
                      // with a type code, a NVARCHAR(512) name and a DATETIME dt. recordId is
                      // added after the two Param columns.
                      createTableSQL(ref myConnection, "databaseValidation", "compteur");
                      createFieldSQL(ref myConnection, "databaseValidation", "databaseId", "INT");
                      createFieldSQL(ref myConnection, "databaseValidation", "databaseLevelId", "INT");
                      createFieldSQL(ref myConnection, "databaseValidation", "type", "INT");
                      createFieldSQL(ref myConnection, "databaseValidation", "databaseName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "databaseValidation", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "databaseValidation", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "databaseValidation", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "databaseValidation", "recordId", "INT");


                      // masterDBKeywords links an INT databaseID to an NVARCHAR(255) keyword. No
                      // uniqueness is declared here, so the same keyword can be stored more than
                      // once for one database.
                      createTableSQL(ref myConnection, "masterDBKeywords", "compteur");
                      createFieldSQL(ref myConnection, "masterDBKeywords", "databaseID", "INT");
                      createFieldSQL(ref myConnection, "masterDBKeywords", "dbKeyword", "NVARCHAR(255)");


                      // EmergencyTimes carries a dtStart and dtEnd pair of DATETIME columns and
                      // has Param1 to Param4 only.
                      createTableSQL(ref myConnection, "EmergencyTimes", "compteur");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "databaseID", "INT");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "recordID", "INT");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "dtStart", "DATETIME");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "dtEnd", "DATETIME");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "Param2", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "Param3", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "EmergencyTimes", "Param4", "NVARCHAR(4000)");


                      // Computers declares Param1 to Param5 as text instead of NVARCHAR(4000), and
                      // site as NVARCHAR(255), whereas Room's site column is INT. compteurEVW is
                      // also added to ComputersStates and ComputersProblems, as INT each time.
                      createTableSQL(ref myConnection, "Computers", "compteur");
                      createFieldSQL(ref myConnection, "Computers", "company_ID", "INT");
                      createFieldSQL(ref myConnection, "Computers", "PCName", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "type", "INT");
                      createFieldSQL(ref myConnection, "Computers", "machineCode", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "MAC", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "Level", "INT");
                      createFieldSQL(ref myConnection, "Computers", "Param1", "text");
                      createFieldSQL(ref myConnection, "Computers", "Param2", "text");
                      createFieldSQL(ref myConnection, "Computers", "Param3", "text");
                      createFieldSQL(ref myConnection, "Computers", "Param4", "text");
                      createFieldSQL(ref myConnection, "Computers", "Param5", "text");
                      createFieldSQL(ref myConnection, "Computers", "lastModified", "DATETIME");
                      createFieldSQL(ref myConnection, "Computers", "compteurEVW", "INT");
                      createFieldSQL(ref myConnection, "Computers", "dateCommande", "DATETIME");
                      createFieldSQL(ref myConnection, "Computers", "dateFinGarantie", "DATETIME");
                      createFieldSQL(ref myConnection, "Computers", "numeroSerie", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "numeroCommande", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "site", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Computers", "state", "INT");


                      // ComputersStates records a state with its stateDate against two INT
                      // columns, compteurC and compteurEVW.
                      createTableSQL(ref myConnection, "ComputersStates", "compteur");
                      createFieldSQL(ref myConnection, "ComputersStates", "compteurC", "INT");
                      createFieldSQL(ref myConnection, "ComputersStates", "compteurEVW", "INT");
                      createFieldSQL(ref myConnection, "ComputersStates", "state", "INT");
                      createFieldSQL(ref myConnection, "ComputersStates", "stateDate", "DATETIME");


                      // logsStats holds four INT counters, compteur1 to compteur4, with idUser and
                      // a DATETIME dt.
                      createTableSQL(ref myConnection, "logsStats", "compteur");
                      createFieldSQL(ref myConnection, "logsStats", "idUser", "INT");
                      createFieldSQL(ref myConnection, "logsStats", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "logsStats", "compteur1", "INT");
                      createFieldSQL(ref myConnection, "logsStats", "compteur2", "INT");
                      createFieldSQL(ref myConnection, "logsStats", "compteur3", "INT");
                      createFieldSQL(ref myConnection, "logsStats", "compteur4", "INT");
                      createFieldSQL(ref myConnection, "logsStats", "Param1", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "logsStats", "Param2", "NVARCHAR(512)");

                      // ComputersProblems uses NVARCHAR(4000) for infos and the Param columns but
                      // NVARCHAR(512) for mails.
                      createTableSQL(ref myConnection, "ComputersProblems", "compteur");
                      createFieldSQL(ref myConnection, "ComputersProblems", "compteurEVW", "INT");
                      createFieldSQL(ref myConnection, "ComputersProblems", "dt", "DATETIME");
                      createFieldSQL(ref myConnection, "ComputersProblems", "type", "INT");
                      createFieldSQL(ref myConnection, "ComputersProblems", "state", "INT");
                      createFieldSQL(ref myConnection, "ComputersProblems", "stateDate", "DATETIME");
                      createFieldSQL(ref myConnection, "ComputersProblems", "infos", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ComputersProblems", "mails", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "ComputersProblems", "Param1", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "ComputersProblems", "Param2", "NVARCHAR(4000)");

                      // MediasDatabases and MediasDatabases2 receive the same three INT columns,
                      // so rows have the same shape in both tables.
                      createTableSQL(ref myConnection, "MediasDatabases", "compteur");
                      createFieldSQL(ref myConnection, "MediasDatabases", "mediaId", "INT");
                      createFieldSQL(ref myConnection, "MediasDatabases", "dataBaseId", "INT");
                      createFieldSQL(ref myConnection, "MediasDatabases", "recordId", "INT");

                      createTableSQL(ref myConnection, "MediasDatabases2", "compteur");
                      createFieldSQL(ref myConnection, "MediasDatabases2", "mediaId", "INT");
                      createFieldSQL(ref myConnection, "MediasDatabases2", "dataBaseId", "INT");
                      createFieldSQL(ref myConnection, "MediasDatabases2", "recordId", "INT");


                      // uniqueIDs holds two INT columns. No uniqueness is declared on uniqueId
                      // here, so duplicate values are not prevented at the database level by this
                      // method.
                      createTableSQL(ref myConnection, "uniqueIDs", "compteur");
                      createFieldSQL(ref myConnection, "uniqueIDs", "uniqueId", "INT");
                      createFieldSQL(ref myConnection, "uniqueIDs", "userId", "INT");


                      // RoomEvents uses text for Param1 to Param5 and NVARCHAR(512) for author,
                      // lastModifiedBy, siteName and roomName. It keeps both ids and names, for
                      // example siteId next to siteName.
                      createTableSQL(ref myConnection, "RoomEvents", "compteur");
                      createFieldSQL(ref myConnection, "RoomEvents", "roomId", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "eventId", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "RoomEvents", "status", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "author", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomEvents", "authorId", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "StartDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomEvents", "EndDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomEvents", "CreatedDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedBy", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomEvents", "lastModifiedId", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "Param1", "text");
                      createFieldSQL(ref myConnection, "RoomEvents", "Param2", "text");
                      createFieldSQL(ref myConnection, "RoomEvents", "Param3", "text");
                      createFieldSQL(ref myConnection, "RoomEvents", "Param4", "text");
                      createFieldSQL(ref myConnection, "RoomEvents", "Param5", "text");
                      createFieldSQL(ref myConnection, "RoomEvents", "bookingId", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "siteId", "INT");
                      createFieldSQL(ref myConnection, "RoomEvents", "siteName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomEvents", "roomName", "NVARCHAR(512)");

                      // RoomTVToolsEvents receives 41 columns, the longest list in the pass. It
                      // repeats the RoomEvents core of room, event, author, date and Param fields,
                      // and adds meeting details, recurrence fields and several INT flags such as
                      // linked, synchro, confirmed, doNotShow and anonymous.
                      createTableSQL(ref myConnection, "RoomTVToolsEvents", "compteur");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "roomId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "eventId", "NVARCHAR(4000)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "status", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "author", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "authorMail", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "authorId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "StartDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "EndDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "CreatedDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedBy", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "lastModifiedId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param1", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param2", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param3", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param4", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "Param5", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "title", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "description", "text");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "participants", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment1", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment2", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "attachment3", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "colorID", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "categories", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "location", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "alterName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurrenceType", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurrence", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "exception", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "recurringEventId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "placeN", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "placeT", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "linked", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "synchro", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "confCode", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "confirmed", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "batId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "solId", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "doNotShow", "INT");
                      createFieldSQL(ref myConnection, "RoomTVToolsEvents", "anonymous", "INT");

                      // RoomBraraLinEventsRecur holds only ids and a StartDate/EndDate pair. Its
                      // eventId is INT, unlike the NVARCHAR(4000) eventId of the two event tables
                      // above.
                      createTableSQL(ref myConnection, "RoomBraraLinEventsRecur", "compteur");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "solId", "INT");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "batId", "INT");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "roomId", "INT");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "eventId", "INT");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "StartDate", "DATETIME");
                      createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "EndDate", "DATETIME");


                      // Demandes gets an INT TicketID column. A Sequences row named 'TicketID' is
                      // seeded further down in this pass, but this method never writes to this
                      // column itself.
                      createTableSQL(ref myConnection, "Demandes", "compteur");
                      createFieldSQL(ref myConnection, "Demandes", "userLevelId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "demandParentId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "Created", "DATETIME");
                      createFieldSQL(ref myConnection, "Demandes", "CreatedId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "CreatedName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "LastUpdated", "DATETIME");
                      createFieldSQL(ref myConnection, "Demandes", "LastUpdatedId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "LastUpdatedName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "Status", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "AssigneeId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "AssigneeName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "Priority", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "AuthorId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "AuthorName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "Title", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "ContentForFrontEnd", "text");
                      createFieldSQL(ref myConnection, "Demandes", "Extra", "text");
                      createFieldSQL(ref myConnection, "Demandes", "StoreName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "CategoryId", "INT");
                      createFieldSQL(ref myConnection, "Demandes", "CategoryName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "Demandes", "TicketID", "INT");

                      // EveryWhereTechniciens stores the same Created and LastUpdated triples
                      // (date, id, name) as Demandes, plus a StartDate/EndDate pair and a text
                      // Extra column.
                      createTableSQL(ref myConnection, "EveryWhereTechniciens", "compteur");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "TechnicienId", "INT");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "TechnicienFullName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "userLevelId", "INT");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "userLevelName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "Created", "DATETIME");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "CreatedId", "INT");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "CreatedName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdated", "DATETIME");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdatedId", "INT");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "LastUpdatedName", "NVARCHAR(512)");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "StartDate", "DATETIME");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "EndDate", "DATETIME");
                      createFieldSQL(ref myConnection, "EveryWhereTechniciens", "Extra", "text");


                      // UserSessionCache passes NOT NULL inside the type text, so the type
                      // argument carries the column definition and not just a type name. UserData
                      // is NVARCHAR(MAX), the only MAX size in the pass. Its two indexes are
                      // created further down, after the Sequences steps.
                      createTableSQL(ref myConnection, "UserSessionCache", "compteur");
                      createFieldSQL(ref myConnection, "UserSessionCache", "GuidId", "NVARCHAR(50) NOT NULL");
                      createFieldSQL(ref myConnection, "UserSessionCache", "UserEmail", "NVARCHAR(255) NOT NULL");
                      createFieldSQL(ref myConnection, "UserSessionCache", "UserId", "INT NOT NULL");
                      createFieldSQL(ref myConnection, "UserSessionCache", "UserData", "NVARCHAR(MAX) NOT NULL");
                      createFieldSQL(ref myConnection, "UserSessionCache", "LastAccess", "DATETIME NOT NULL");
                      createFieldSQL(ref myConnection, "UserSessionCache", "ExpiresAt", "DATETIME NOT NULL");


                      // Sequences holds SequenceName as NVARCHAR(100) and CurrentValue as INT. Its
                      // unique index and its 'TicketID' seed row come later in the pass, after the
                      // RecordSetCache steps.
                      createTableSQL(ref myConnection, "Sequences", "compteur");
                      createFieldSQL(ref myConnection, "Sequences", "SequenceName", "NVARCHAR(100)");
                      createFieldSQL(ref myConnection, "Sequences", "CurrentValue", "INT");
                      createFieldSQL(ref myConnection, "Sequences", "Description", "NVARCHAR(255)");
                      createFieldSQL(ref myConnection, "Sequences", "Created", "DATETIME");
                      createFieldSQL(ref myConnection, "Sequences", "LastUpdated", "DATETIME");

                    // RecordSetCache is the only table passed 'Id' as the second createTableSQL
                    // argument. It is also the only table using DATETIME2 and VARCHAR, while BIT
                    // appears here and in RefreshTokens.
                    createTableSQL(ref myConnection, "RecordSetCache", "Id");
                    createFieldSQL(ref myConnection, "RecordSetCache", "SourceUrl", "NVARCHAR(2000)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "UrlHash", "VARCHAR(64)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "CachePath", "NVARCHAR(500)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastFetch", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastAccess", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "RefCount", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "ExpiresAt", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "SourceType", "VARCHAR(50)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "UpdateFrequency", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "Title", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsPrivate", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "MediaRootId", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "MediaRootPath", "NVARCHAR(500)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "CreatorUserId", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsActive", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "LastDeviceAccess", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "DeactivatedDate", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "DeactivationReason", "VARCHAR(50)");
                    createFieldSQL(ref myConnection, "RecordSetCache", "ScheduledDeletionDate", "DATETIME2");
                    createFieldSQL(ref myConnection, "RecordSetCache", "IsFeatured", "BIT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedOrder", "INT");
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedDate", "DATETIME2");     // When it was featured
                    createFieldSQL(ref myConnection, "RecordSetCache", "FeaturedByUserId", "INT");

                    // Add default constraints
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "RefCount", "0");
                    // Default values are passed as SQL text: 0 or 1 for the BIT and INT columns,
                    // and GETUTCDATE() so that the timestamp columns default to the server's
                    // current UTC time. These calls follow the column calls above in the pass.
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "LastFetch", "GETUTCDATE()");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "LastAccess", "GETUTCDATE()");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "DownloadDate", "GETUTCDATE()");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsPrivate", "0");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsActive", "1");
                    AddDefaultConstraintSQL(ref myConnection, "RecordSetCache", "IsFeatured", "0");

                    // Add indexes
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_UrlHash", "UrlHash");
                    // Each index names a column added to RecordSetCache above, and these calls
                    // come after the column calls in the pass. IX_UrlHash and IX_LastAccess carry
                    // no table prefix, unlike the four IX_RecordSetCache_ indexes that follow.
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_LastAccess", "LastAccess");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_RefCount", "RefCount");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_Title", "Title");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_MediaRootId", "MediaRootId");
                    CreateIndexSQL(ref myConnection, "RecordSetCache", "IX_RecordSetCache_IsActive", "IsActive");

                    // The guard matches sys.indexes on both the index name and
                    // OBJECT_ID('Sequences'), so a rerun skips creation once the index exists.
                    // Because the index is UNIQUE, creating it fails if Sequences already holds
                    // two rows with the same SequenceName. That exception ends the pass, and the
                    // version stays unchanged.
                    string sql = @"
    IF NOT EXISTS (
        SELECT * FROM sys.indexes 
        WHERE name='IX_Sequences_SequenceName' AND object_id = OBJECT_ID('Sequences')
    )
    BEGIN
        CREATE UNIQUE INDEX IX_Sequences_SequenceName ON Sequences(SequenceName);
    END";
                    // This command is given the connection in its constructor, unlike the
                    // attach-after pattern above. It is not reused afterwards.
                    SqlCommand cmd = new SqlCommand(sql, myConnection);
                    cmd.ExecuteNonQuery();

                    // The TicketID row is inserted with CurrentValue 1000 and GETUTCDATE() for
                    // both dates, but only when no row with that name exists. A rerun of the pass
                    // therefore never resets a counter that has already moved past 1000. It runs
                    // after the unique index, so a second TicketID row cannot be added later.
                    string initSql = @"
    IF NOT EXISTS (SELECT 1 FROM Sequences WHERE SequenceName = 'TicketID')
    BEGIN
        INSERT INTO Sequences (SequenceName, CurrentValue, Description, Created, LastUpdated) 
        VALUES ('TicketID', 1000, 'Séquence pour les numéros de tickets', GETUTCDATE(), GETUTCDATE());
    END";
                    SqlCommand initCmd = new SqlCommand(initSql, myConnection);
                    initCmd.ExecuteNonQuery();


                    // Add explicit index definitions after creating table
                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_UserSessionCache_GuidId') CREATE UNIQUE INDEX IX_UserSessionCache_GuidId ON UserSessionCache(GuidId);";
                    // These guards look up the index name in sys.indexes without restricting it to
                    // UserSessionCache's object id. Any index with that name on any table in the
                    // database makes the CREATE be skipped.
                    myCommand = new SqlCommand(mySQL, myConnection);
                    myCommand.ExecuteNonQuery();

                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_UserSessionCache_UserId') CREATE INDEX IX_UserSessionCache_UserId ON UserSessionCache(UserId);";
                    // myCommand is reused for the second UserSessionCache index by changing only
                    // CommandText, so it keeps the connection given in its constructor on the line
                    // above.
                    myCommand.CommandText = mySQL;
                    myCommand.ExecuteNonQuery();



                    // RefreshTokens table for persistent JWT sessions
                    createTableSQL(ref myConnection, "RefreshTokens", "id");
                    // RefreshTokens is created with 'id' as its createTableSQL argument. token is
                    // NVARCHAR(255), and the BIT columns is_revoked and is_trustedDevice receive
                    // no default constraint in this method, unlike those of RecordSetCache.
                    createFieldSQL(ref myConnection, "RefreshTokens", "token", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "user_id", "INT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "username", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "issued_at", "DATETIME");
                    createFieldSQL(ref myConnection, "RefreshTokens", "expires_at", "DATETIME");
                    createFieldSQL(ref myConnection, "RefreshTokens", "is_revoked", "BIT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "device_info", "NVARCHAR(1000)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "ip_address", "NVARCHAR(50)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "jwt_id", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "RefreshTokens", "is_trustedDevice", "BIT");
                    createFieldSQL(ref myConnection, "RefreshTokens", "logasEmail", "NVARCHAR(255)");
                    // A unique index on token means inserting a token value already present fails.
                    // Creating the index also fails if duplicate tokens already exist, which ends
                    // the pass before the version write.
                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_Token') CREATE UNIQUE INDEX IX_RefreshTokens_Token ON RefreshTokens(token);";
                    myCommand = new SqlCommand(mySQL, myConnection);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // The three remaining RefreshTokens indexes are non-unique, on user_id,
                    // expires_at and jwt_id. Each uses the same name-only IF NOT EXISTS guard as
                    // the UserSessionCache indexes.
                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_UserId') CREATE INDEX IX_RefreshTokens_UserId ON RefreshTokens(user_id);";
                    myCommand = new SqlCommand(mySQL, myConnection);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_ExpiresAt') CREATE INDEX IX_RefreshTokens_ExpiresAt ON RefreshTokens(expires_at);";
                    myCommand = new SqlCommand(mySQL, myConnection);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    mySQL = "IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'IX_RefreshTokens_JwtId') CREATE INDEX IX_RefreshTokens_JwtId ON RefreshTokens(jwt_id);";
                    myCommand = new SqlCommand(mySQL, myConnection);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // This is the pass's last step. With no WHERE, the UPDATE sets version on
                    // every row of databaseVersion to QuaviZoVersion. Only a pass that reached
                    // this line stores the new value, and the next call then compares 243 with 243
                    // and skips the pass.
                    mySQL = "UPDATE databaseVersion SET databaseVersion.[version]=@version;";
                    myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@version", System.Data.SqlDbType.Int).Value = QuaviZoVersion;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();


                }
            }
            catch (System.Exception E)
            {
                // The null check guards only the log call. error is assigned on the next line
                // either way.
                if (E.Message != null)
                    AjouteDebugSQL("Connect SQL error:" + E.Message);
                // error is written only here, on failure. A successful call does not clear it, so
                // a value left by an earlier failure is still there after a later success.
                error = E.Message;
            }
        }
    }
}
