/*
 * Upgrades the schema of a SQL Server database over an already-open connection that the caller
 * passes in, driven by a version number stored in the databaseVersion table. The one method first
 * blanks the names of certain level-0 MediaItems rows, then reads the stored version. If that
 * version is below the build's number, if force is set, or if the table has no row, it empties
 * bufMemo1 in two option tables, runs a long ordered list of createTableSQL and createFieldSQL
 * calls, and then writes the build's number back. The connection is shared with those helpers by
 * ref. Any exception ends the run, is logged through AjouteDebugSQL and is kept in the error
 * member.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Brings the schema of the connected database up to the level this build expects. Every
        /// call first blanks the names of the level-0 MediaItems rows. The version bookkeeping and
        /// the table and column pass follow only when the stored version is below
        /// TVTSchedulerVersion, when force is set, or when databaseVersion has no row. myConnection
        /// must already be open: the first ExecuteNonQuery on a closed connection throws, the catch
        /// logs it, and nothing else runs. The connection is passed on by ref to every helper, so a
        /// helper that assigns it changes the connection for all later calls.
        /// </summary>
        public void updateDatabaseDefinitionSQL(ref System.Data.SqlClient.SqlConnection myConnection, bool force)
        {
            // One try covers every step. The first exception ends the call: statements that
            // already ran stay in effect, and everything after the failing one is skipped. The
            // caller learns of it only through the log and error.
            try
            {
                // These two blanking updates run on every call, before the version is read and
                // whether or not an upgrade follows. They need MediaItems and its name, type,
                // dirType and level columns to exist already, because none of them is created
                // below. A failure here skips the version check and the whole pass. The two
                // statements differ only in the type value: 1 here, 0 in the next.
                SqlCommand mycommand2 = new SqlCommand("UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=1 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);")
                {
                    Connection = myConnection
                };
                // ExecuteNonQuery runs the statement at once on the caller's connection and
                // returns the number of rows changed, which is not kept. Zero matching rows is
                // therefore handled exactly like many: an empty MediaItems table, or one with no
                // level-0 rows of this kind, lets control move on to the second update with no
                // note in the log. Only an exception, such as a missing column, changes the path.
                mycommand2.ExecuteNonQuery();
                // Each statement in this method gets its own SqlCommand, which is disposed right
                // after it runs and never reused. The next update therefore builds a fresh command
                // object and binds it to the same connection instead of changing CommandText on
                // this one. Disposing a SqlCommand does not close its connection, so myConnection
                // stays open for every later step.
                mycommand2.Dispose();

                // Together the two updates cover rows whose type is 0 or 1. A row with dirType=1
                // and level=0 but another type value keeps its name: for example, type=2,
                // dirType=1, level=0 matches neither WHERE clause and is left as it was. A row
                // with level=1 is untouched whatever its type, because both statements require
                // level=0.
                SqlCommand mycommand = new SqlCommand("UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=0 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);")
                {
                    Connection = myConnection
                };
                // Running the pair again on the same data changes nothing further, because the
                // matching names are already the empty string, so repeated calls leave these rows
                // in the same state. Only rows present at this moment are touched. A matching row
                // added later with a non-empty name keeps that name until the next call of this
                // method.
                mycommand.ExecuteNonQuery();
                mycommand.Dispose();

                // databaseVersion is not created by this method. If it is missing, this SELECT
                // throws and neither the version write nor the pass runs.
                SqlCommand mycommand3
                = new SqlCommand("SELECT * FROM databaseVersion;");
                // Setting Connection after construction does the same as the object-initializer
                // form used for the two updates. Both bind the command to the caller's connection
                // object, which at this point is still the one passed in: no helper has yet
                // received it by ref, so nothing has had a chance to replace it. From the first
                // createTableSQL call onward, myConnection is whatever the helpers leave in it.
                mycommand3.Connection = myConnection;

                // Raise this number whenever tables or columns are added below. The pass runs only
                // when the stored version is lower, so an installation already at the current
                // number never sees a new createFieldSQL line unless called with force. Example: a
                // stored 201 runs the pass and writes 202; a stored 202 or 205 skips it.
                Int32 TVTSchedulerVersion = 202; //version number of TVTScheduler.
                // version feeds only the comparison and the debug line; it is never written back.
                // Starting it at 0 makes both an empty table and a NULL stored value rank below
                // any positive target, so those paths need no separate test. A negative stored
                // value also runs the pass: for example, -1 < 202 sets the flag.
                int version = 0;
                // forceUpdate works as a flag: 0 skips the pass and 1 runs it, and no other value
                // is ever assigned. It sits beside the force parameter so that the empty-table
                // branch, which never looks at force, can request the pass the same way the
                // comparison branch does. That leaves a single test below to choose between
                // skipping and upgrading.
                int forceUpdate = 0;

                // The reader starts before the first row and fetches nothing until Read is called.
                // When Read returns false, the SELECT succeeded on an existing but empty table,
                // and that is what chooses the insert branch instead of the comparison.
                SqlDataReader MyReader2 = mycommand3.ExecuteReader();
                // Only the first row returned decides whether the pass runs; any further rows are
                // not read here.
                if (MyReader2.Read())
                {
                    // Reading by column name throws IndexOutOfRangeException when databaseVersion
                    // has no column called version, so that case leaves through the catch before
                    // any comparison is made. A NULL in that column does not throw here, because
                    // ToString on DBNull yields an empty string.
                    string version1 = MyReader2["version"].ToString();

                    // Ordinal 1 is the second column returned by SELECT *. The decision therefore
                    // depends on the column order of databaseVersion, not on the "version" name
                    // read just above. GetInt32 throws if that column is not an int, and the catch
                    // then stores the message, so the schema pass never runs. A NULL leaves
                    // version at 0, which is below 202, so the pass runs.
                    if (!MyReader2.IsDBNull(1)) version = MyReader2.GetInt32(1);
                    // The reader must be closed before any other command runs on this connection.
                    // SqlClient refuses a second command while a DataReader is open on it, unless
                    // multiple active result sets are enabled. That is why both branches close it
                    // before writing the version.
                    MyReader2.Close();
                    // After Close and Dispose the connection is free again, which the forced path
                    // needs: its first statements are the bufMemo1 updates, and without multiple
                    // active result sets they would be refused while this reader is open. On the
                    // skip path nothing else runs, so the method ends with the reader already
                    // released and nothing written.
                    MyReader2.Dispose();

                    // The test is strictly less-than, so a stored value equal to or above 202
                    // leaves the schema alone. With force set the pass runs regardless, and a
                    // database that stored 205 is rewritten to 202.
                    if (version < TVTSchedulerVersion || force == true)
                    {
                        // forceUpdate is set on both paths that write the version, after the pass
                        // below. The pass depends only on this flag, not on force directly.
                        forceUpdate = 1;
                    }

                }
                else
                {
                    // Reaching this branch means Read returned false: the table exists and holds
                    // no rows. The reader is closed before the INSERT for the same reason as in
                    // the other branch. The force argument plays no part here, since an empty
                    // table runs the pass whether force is true or false.
                    MyReader2.Close();
                    MyReader2.Dispose();
                    // When databaseVersion is empty, one row holding 0 is inserted and the pass runs
                    // as on a first install; the current number is written after it.
                    SqlCommand versionCommand
                        = new SqlCommand("INSERT INTO databaseVersion([version]) VALUES (" + "'0');");
                    // The INSERT lists only the version column, so every other column of the new
                    // row takes its default or NULL. A second column declared NOT NULL without a
                    // default would make this statement throw, and the catch would then skip the
                    // whole pass. The value is written as the string literal '0', which SQL Server
                    // converts implicitly when the column is numeric.
                    versionCommand.Connection = myConnection;
                    // After this insert the table holds one row, so a later call finds it with
                    // Read and takes the comparison branch instead of inserting again. If this
                    // call fails before the closing UPDATE, that row still says 0, so the next
                    // call compares 0 with 202 and runs the pass again.
                    versionCommand.ExecuteNonQuery();
                    versionCommand.Dispose();
                    // The flag is set directly rather than by reading the new row back. This
                    // branch therefore needs no second query and never depends on how the version
                    // column is typed or ordered.
                    forceUpdate = 1;
                }
                // Worked cases: a stored 150 with force false sets the flag, runs the pass and
                // writes 202. A stored 202 with force false leaves the flag at 0, so the call ends
                // after the two MediaItems updates and the SELECT and writes nothing. A stored 202
                // with force true runs the full pass and writes 202 again.
                if (forceUpdate == 1)
                {
                    // version still holds the value read before the update. On the insert path it
                    // was never read, so the log shows 0.
                    AjouteDebugSQL("updateDatabaseDefinitionSQL TVTSchedulerVersion=" + TVTSchedulerVersion.ToString() + " databaseVersion = " + version.ToString());


                    // With no WHERE clause, bufMemo1 is emptied in every row of mainOptions, and
                    // the next statement does the same for usersOptions. This runs only when the
                    // pass runs and before the schema calls, so both tables and their bufMemo1
                    // column must already exist or the pass stops here.
                    SqlCommand updatecommand = new SqlCommand("UPDATE mainOptions SET mainOptions.[bufMemo1]=@bufMemo1;");
                    // The parameter is typed NVarChar(255), and the value written is an empty
                    // string, not NULL.
                    updatecommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    // The empty string travels as a parameter value, not as text inside the SQL,
                    // so the statement text is the same fixed string on every run. The declared
                    // size of 255 sets the parameter's length. The value sent is empty, so it fits
                    // within that size whatever length the bufMemo1 column itself is declared
                    // with.
                    updatecommand.Connection = myConnection;
                    // Every row of mainOptions is rewritten, including rows whose bufMemo1 is
                    // already empty. The count of changed rows is not checked, so an empty
                    // mainOptions table is not treated as a failure and control moves straight on
                    // to usersOptions.
                    updatecommand.ExecuteNonQuery();
                    updatecommand.Dispose();


                    // The same parameter name can be used again because each SqlCommand carries
                    // its own Parameters collection, and nothing from the disposed mainOptions
                    // command carries over. If usersOptions or its bufMemo1 column is missing, the
                    // mainOptions update has already been applied and stays in effect, and no
                    // schema call runs.
                    SqlCommand updatecommand2 = new SqlCommand("UPDATE usersOptions SET usersOptions.[bufMemo1]=@bufMemo1;");
                    updatecommand2.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    updatecommand2.Connection = myConnection;
                    updatecommand2.ExecuteNonQuery();
                    updatecommand2.Dispose();

                    // On every forced call the pass runs in full over a database that already
                    // holds these tables and columns, so each helper call is repeated against
                    // existing objects. The list only creates: removing a line here leaves the
                    // existing table or column in place. Within a group, each table's
                    // createTableSQL call comes before the createFieldSQL calls for that table,
                    // and every table gets "compteur" as the second argument.
                    createTableSQL(ref myConnection, "userProfiles", "compteur");
                    // Each createFieldSQL call names the table, the column and a T-SQL type
                    // written as plain text, such as NVARCHAR(255), INT, DATETIME or text. The
                    // type string is passed exactly as written, so its spelling and size are what
                    // the helper receives for that column.
                    createFieldSQL(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

                    createTableSQL(ref myConnection, "Serveurs", "compteur");
                    createFieldSQL(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
                    // This column name contains a space, so any query using it must write [Last
                    // Connexion].
                    createFieldSQL(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
                    // Problem is the only INT among the Serveurs columns listed here; the other
                    // five are NVARCHAR(255). Sorts and comparisons on Problem are therefore
                    // numeric, while those on the rest are textual. For example, as text '10'
                    // sorts before '9', but as INT 9 comes before 10.
                    createFieldSQL(ref myConnection, "Serveurs", "Problem", "INT");
                    // Companies has no createTableSQL call here, so it must already exist. Its
                    // key1 is INT, while key1 on Serveurs is NVARCHAR(255), so the two columns do
                    // not share a type.
                    createFieldSQL(ref myConnection, "Companies", "key1", "INT");

                    createTableSQL(ref myConnection, "Applications", "compteur");
                    createFieldSQL(ref myConnection, "Applications", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "Applications", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Applications", "Bdds", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Applications", "Level", "INT");
                    // 4000 is the largest fixed length SQL Server allows for NVARCHAR. Longer
                    // values need NVARCHAR(MAX) or, as elsewhere in this list, text.
                    createFieldSQL(ref myConnection, "Applications", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "Param4", "NVARCHAR(4000)");
                    // At two bytes per NVARCHAR character, five full NVARCHAR(4000) columns hold 5
                    // × 4000 × 2 = 40,000 bytes, far above SQL Server's 8,060-byte in-row limit.
                    // The server moves such values to row-overflow pages, so a row with every
                    // Param column full is still accepted but costs extra page reads.
                    createFieldSQL(ref myConnection, "Applications", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Applications", "dirType", "INT");

                    createTableSQL(ref myConnection, "ApplicationItems", "compteur");
                    createFieldSQL(ref myConnection, "ApplicationItems", "dashboard", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "type1", "INT");
                    createFieldSQL(ref myConnection, "ApplicationItems", "mid", "INT");
                    // Like order1 on Languages, this order1 carries a digit, so unlike the order
                    // columns on Room and Floors it needs no brackets in queries.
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

                    // MMessageItems has the same columns as ApplicationItems plus dt, and
                    // MMessages has the same columns as Applications.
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

                    createTableSQL(ref myConnection, "Languages", "compteur");
                    createFieldSQL(ref myConnection, "Languages", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
                    // "Default" is a reserved word in T-SQL, so queries must write [Default].
                    createFieldSQL(ref myConnection, "Languages", "Default", "INT");
                    createFieldSQL(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "order1", "INT");

                    // users, MediaItems, jobs, ScheduleLevels, ScheduleGroups, Schedules and
                    // ScheduleElementItems only get columns in this method; none of them has a
                    // createTableSQL call.
                    createFieldSQL(ref myConnection, "users", "flag", "INT");
                    // startingLevelTemplates1 is NVARCHAR(255), while startingLevelTemplates1b a
                    // few entries below is INT. The two similar names hold different kinds of
                    // value, so code reading one cannot reuse the conversion of the other. In all,
                    // users receives 31 columns in this pass, each as a separate helper call.
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "users", "Admin", "INT");
                    createFieldSQL(ref myConnection, "users", "referencedUser", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDatabase", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1b", "INT");
                    createFieldSQL(ref myConnection, "users", "dashboardNum", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDashboard", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelMessage", "INT");
                    // param1 to param8 on users start lowercase, while most other tables here use
                    // Param1 and so on. Identifier case matters only under a case-sensitive
                    // database collation. Under a case-insensitive one, Param1 and param1 name the
                    // same column, so the spelling here shows in metadata but queries need not
                    // match it.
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

                    // scheduledJobs pairs recurType with recurInterval, both plain INT. The schema
                    // fixes no unit or range for recurInterval, so whatever unit it carries is set
                    // only by the code that writes and reads it.
                    createTableSQL(ref myConnection, "scheduledJobs", "compteur");
                    createFieldSQL(ref myConnection, "scheduledJobs", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "level", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "type", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "recurType", "INT");
                    createFieldSQL(ref myConnection, "scheduledJobs", "recurInterval", "INT");
                    // DATETIME starts at the year 1753, so a .NET DateTime.MinValue, whose year is
                    // 1, cannot be written to beginDate or to any other DATETIME column in this
                    // list. Such a write fails with an out-of-range error rather than storing a
                    // clamped value.
                    createFieldSQL(ref myConnection, "scheduledJobs", "beginDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "endDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "jobDate", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "lastExecuted", "DATETIME");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "scheduledJobs", "Param5", "NVARCHAR(4000)");

                    // These columns are added only after the blanking updates at the top have
                    // already run, so those updates must not reference any of them.
                    createFieldSQL(ref myConnection, "MediaItems", "encoded", "INT");
                    createFieldSQL(ref myConnection, "MediaItems", "masterLevel", "INT");
                    // text is SQL Server's older large-text type. It is not Unicode, unlike
                    // NVARCHAR, and it cannot be compared with = or used in ORDER BY or GROUP BY
                    // without a CAST. Param6 here, and on bookingElt and Room, is text while
                    // Param1 to Param5 are NVARCHAR(4000), so these columns do not behave alike in
                    // queries.
                    createFieldSQL(ref myConnection, "MediaItems", "Param6", "text");
                    // canvaId is text, and a text column cannot be an index key. Any lookup
                    // filtered on canvaId therefore reads through the table instead of seeking an
                    // index.
                    createFieldSQL(ref myConnection, "MediaItems", "canvaId", "text");
                    createFieldSQL(ref myConnection, "MediaItems", "createdBy", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MediaItems", "lastModifiedBy", "NVARCHAR(255)");
                    // nameForSearch here starts lowercase, while users gets NameForSearch. Under a
                    // case-insensitive collation the two spellings behave the same in queries.
                    createFieldSQL(ref myConnection, "MediaItems", "nameForSearch", "NVARCHAR(255)");

                    // "user" is a reserved word in T-SQL. Any query naming this column, or the
                    // user column on bookingElt and Room, must bracket it as [user].
                    createFieldSQL(ref myConnection, "jobs", "user", "NVARCHAR(255)");

                    // Licences gets only Param1 to Param3, where most tables in this list get five
                    // Param columns. A query or copy routine written for five will find no Param4
                    // or Param5 here.
                    createTableSQL(ref myConnection, "Licences", "compteur");
                    createFieldSQL(ref myConnection, "Licences", "Level", "INT");
                    createFieldSQL(ref myConnection, "Licences", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");

                    createFieldSQL(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "masterLevel", "INT");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "FlagsWA", "INT");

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
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param6", "text");


                    // Site's Flags1, Flags2 and five Param columns repeat the pattern of
                    // bookingElt and Room. Each table declares them in its own group of calls, so
                    // a change to that pattern has to be made in every group.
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
                    createFieldSQL(ref myConnection, "Site", "capteurLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Site", "ubeeState", "INT");
                    createFieldSQL(ref myConnection, "Site", "ubeeStateLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Site", "lastModifiedEvent", "DATETIME");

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
                    createFieldSQL(ref myConnection, "IPX800", "output1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "output2", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "intput1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "intput2", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "valslastModified", "DATETIME");





                    // Room gets 28 columns in this pass. Its site column is INT, whereas Computers
                    // gets an NVARCHAR(255) column also called site. The same name therefore holds
                    // a number on one table and free text on the other, and joins or copies
                    // between them need a conversion.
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
                    // "order" is a reserved word in T-SQL, so this column and order on Floors must
                    // be written as [order] in queries.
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
                    // occupied, clign and clign1 are declared as plain INT, so each accepts any
                    // integer from -2,147,483,648 to 2,147,483,647. Nothing in these calls limits
                    // them to 0 and 1.
                    createFieldSQL(ref myConnection, "Room", "occupied", "INT");
                    createFieldSQL(ref myConnection, "Room", "lastModifiedEvent", "DATETIME");
                    createFieldSQL(ref myConnection, "Room", "clign", "INT");
                    createFieldSQL(ref myConnection, "Room", "clign1", "INT");


                    // roomStats keeps startDate and endDate as DATETIME, and also hdeb, hfin, jour
                    // and jourM as INT. These are independent columns, so nothing in the schema
                    // keeps the INT values in step with the dates.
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
                    // evId is NVARCHAR(4000), the same type as eventId on RoomEvents and
                    // RoomBraraLinEvents. It compares with those columns without conversion,
                    // unlike the INT eventId of RoomBraraLinEventsRecur.
                    createFieldSQL(ref myConnection, "roomStats", "evId", "NVARCHAR(4000)");

                    // IEEE is stored as NVARCHAR(255), so its values are compared as strings.
                    // Leading zeros are kept, and '0A' and '0a' compare equal only under a
                    // case-insensitive collation.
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

                    // planName, planName2 and planMask are NVARCHAR(512), twice the 255 used for
                    // name, so longer values fit in those three than in name itself.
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



                    // Each of the four CCFUniteNotables tables is built from its own list of
                    // calls. Adding a column to one leaves the other three without it, so keeping
                    // them alike means adding the same line in each group.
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
                    // Only the third and fourth CCFUniteNotables tables get myorder; otherwise all
                    // four have the same columns.
                    createFieldSQL(ref myConnection, "CCFUniteNotables3", "myorder", "INT");

                    createTableSQL(ref myConnection, "CCFUniteNotables4", "compteur");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "unite", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Objet", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "Color", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "styleText", "INT");
                    createFieldSQL(ref myConnection, "CCFUniteNotables4", "myorder", "INT");

                    createTableSQL(ref myConnection, "CCF", "compteur");
                    createFieldSQL(ref myConnection, "CCF", "dt", "DATETIME");

                    // Only fermetures and horaire get NVARCHAR(4000) on GCMSites; the other seven
                    // columns are NVARCHAR(255). Only those two columns accept text longer than
                    // 255 characters.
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

                    // GCMSiteUsers gets just two INT columns, and the calls pass only a type.
                    // Nothing here declares the idSite and idUser pair unique, so as far as these
                    // calls go the same pair can be stored more than once.
                    createTableSQL(ref myConnection, "GCMSiteUsers", "compteur");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idSite", "INT");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idUser", "INT");


                    // ressourcesTVT and ressourcesMess both get Type, Name and Param1 to Param5.
                    // Only ressourcesTVT has Flags, and only ressourcesMess has dt.
                    createTableSQL(ref myConnection, "ressourcesTVT", "compteur");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "ownerId", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "ownerType", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Type", "INT");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ressourcesTVT", "Flags", "INT");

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





                    createTableSQL(ref myConnection, "logs", "compteur");
                    createFieldSQL(ref myConnection, "logs", "type", "INT");
                    createFieldSQL(ref myConnection, "logs", "idElt", "INT");
                    createFieldSQL(ref myConnection, "logs", "idUser", "INT");
                    // DATETIME rounds times to .000, .003 or .007 of a second. For example,
                    // 10:00:00.001 is stored as 10:00:00.000 and 10:00:00.999 rolls over to
                    // 10:00:01.000, so two log rows written a millisecond apart can carry the same
                    // dt.
                    createFieldSQL(ref myConnection, "logs", "dt", "DATETIME");
                    // Param1 and Param2 on logs, and on logsStats, are NVARCHAR(512), narrower
                    // than the 4000 used for Param columns on most other tables. By default SQL
                    // Server rejects a longer value with a truncation error rather than cutting
                    // it.
                    createFieldSQL(ref myConnection, "logs", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logs", "Param2", "NVARCHAR(512)");

                    // These three calls add columns to tables that this method never creates, and
                    // the method makes no check of its own. What happens when one of those tables
                    // is missing is decided inside createFieldSQL. If an exception surfaces here,
                    // the catch ends the pass before databaseValidation and everything after it.
                    createFieldSQL(ref myConnection, "ScheduleGroups", "lastModified", "DATETIME");
                    // Schedules gets lastModifiedDate while ScheduleGroups gets lastModified, so
                    // no single column name serves a query over both tables.
                    createFieldSQL(ref myConnection, "Schedules", "lastModifiedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "ScheduleElementItems", "FlagsWA", "INT");


                    // databaseValidation is created here, unlike databaseVersion, which this
                    // method only reads, inserts into and updates. The names are close, but
                    // nothing in this code links the two tables.
                    createTableSQL(ref myConnection, "databaseValidation", "compteur");

                    createFieldSQL(ref myConnection, "databaseValidation", "databaseId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseLevelId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "type", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "databaseValidation", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "recordId", "INT");

                    createTableSQL(ref myConnection, "masterDBKeywords", "compteur");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "dbKeyword", "NVARCHAR(255)");

                    // dtStart and dtEnd are separate DATETIME columns. The calls add no rule that
                    // dtEnd is later than dtStart, and EmergencyTimes gets only Param1 to Param4.
                    createTableSQL(ref myConnection, "EmergencyTimes", "compteur");

                    createFieldSQL(ref myConnection, "EmergencyTimes", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "recordID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtStart", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtEnd", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param4", "NVARCHAR(4000)");

                    createTableSQL(ref myConnection, "Computers", "compteur");
                    createFieldSQL(ref myConnection, "Computers", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "Computers", "PCName", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "type", "INT");
                    createFieldSQL(ref myConnection, "Computers", "machineCode", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "MAC", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "Level", "INT");
                    // On Computers all five Param columns are text, unlike the NVARCHAR(4000)
                    // Param columns of most other tables.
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

                    createTableSQL(ref myConnection, "ComputersStates", "compteur");
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurC", "INT");
                    // compteurEVW is INT on Computers, ComputersStates and ComputersProblems
                    // alike, so its values can be matched across the three tables without
                    // conversion.
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "state", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "stateDate", "DATETIME");

                    // compteur1 to compteur4 are INT, with a ceiling of 2,147,483,647. An UPDATE
                    // that adds past that value fails with an arithmetic overflow error instead of
                    // wrapping, and that statement changes nothing.
                    createTableSQL(ref myConnection, "logsStats", "compteur");
                    createFieldSQL(ref myConnection, "logsStats", "idUser", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "logsStats", "compteur1", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur2", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur3", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur4", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logsStats", "Param2", "NVARCHAR(512)");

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

                    // MediasDatabases and MediasDatabases2 get the same three INT columns in the
                    // same order. dataBaseId, with a capital B, differs from databaseId on
                    // databaseValidation only by case, which matters only under a case-sensitive
                    // collation.
                    createTableSQL(ref myConnection, "MediasDatabases", "compteur");
                    createFieldSQL(ref myConnection, "MediasDatabases", "mediaId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "dataBaseId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "recordId", "INT");

                    createTableSQL(ref myConnection, "MediasDatabases2", "compteur");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "mediaId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "dataBaseId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases2", "recordId", "INT");

                    // The call passes only INT for uniqueId, so this method declares no
                    // uniqueness. As far as these calls go, the same uniqueId can appear in
                    // several rows.
                    createTableSQL(ref myConnection, "uniqueIDs", "compteur");
                    createFieldSQL(ref myConnection, "uniqueIDs", "uniqueId", "INT");
                    createFieldSQL(ref myConnection, "uniqueIDs", "userId", "INT");

                    // RoomEvents and RoomBraraLinEvents share roomId, eventId, status, author,
                    // authorId, the four date columns, lastModifiedBy, lastModifiedId and Param1
                    // to Param5. Each table has its own list of calls, so changing a shared column
                    // in one list does not change it in the other.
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

                    // RoomBraraLinEvents gets 40 columns here, the longest list in the pass, and
                    // each is a separate helper call every time the pass runs. Its text columns
                    // are Param1 to Param5 and description, and eventId is NVARCHAR(4000). Every
                    // other column is INT, DATETIME or NVARCHAR(512).
                    createTableSQL(ref myConnection, "RoomBraraLinEvents", "compteur");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "roomId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "eventId", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "status", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "author", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "authorMail", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "authorId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "EndDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "CreatedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "lastModifiedDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "lastModifiedBy", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "lastModifiedId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "Param1", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "Param2", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "Param3", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "Param4", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "Param5", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "title", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "description", "text");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "participants", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "attachment1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "attachment2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "attachment3", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "colorID", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "categories", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "location", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "alterName", "NVARCHAR(512)");
                    // recurrence and exception are NVARCHAR(512), so a recurrence rule or
                    // exception list longer than 512 characters does not fit. recurrenceType
                    // beside them is INT.
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "recurrenceType", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "recurrence", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "exception", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "recurringEventId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "placeN", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "placeT", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "linked", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "synchro", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "confCode", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "confirmed", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "batId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "solId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEvents", "doNotShow", "INT");

                    // RoomBraraLinEventsRecur repeats solId, batId and roomId and adds only
                    // eventId and a start and end date, six columns in all.
                    createTableSQL(ref myConnection, "RoomBraraLinEventsRecur", "compteur");
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "solId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "batId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "roomId", "INT");
                    // eventId is INT here but NVARCHAR(4000) on RoomBraraLinEvents and RoomEvents,
                    // so comparing it with those columns needs a conversion. recurringEventId on
                    // RoomBraraLinEvents is also INT.
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "eventId", "INT");
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "StartDate", "DATETIME");
                    createFieldSQL(ref myConnection, "RoomBraraLinEventsRecur", "EndDate", "DATETIME");
                    // SendState3 is the last table in the pass. A table or column added after it
                    // still runs before the closing version UPDATE, and that is what ties it to
                    // the version number. A call placed after that UPDATE would fall outside the
                    // upgrade's bookkeeping.
                    createTableSQL(ref myConnection, "SendState3", "compteur");
                    createFieldSQL(ref myConnection, "SendState3", "eventDate", "DATETIME");
                    createFieldSQL(ref myConnection, "SendState3", "deviceId", "INT");
                    createFieldSQL(ref myConnection, "SendState3", "deviceName", "NVARCHAR(512)");
                    // deviceVersion holds at most 20 characters; by default a longer value makes
                    // the insert fail.
                    createFieldSQL(ref myConnection, "SendState3", "deviceVersion", "NVARCHAR(20)");
                    createFieldSQL(ref myConnection, "SendState3", "scheduleLevelId", "INT");
                    createFieldSQL(ref myConnection, "SendState3", "scheduleLevelName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "SendState3", "scheduleDate", "DATETIME");
                    createFieldSQL(ref myConnection, "SendState3", "scheduleName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "SendState3", "eltName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "SendState3", "eltSince", "INT");

                    // The version is written only after the pass, so a step that throws leaves it
                    // for the next call.
                    SqlCommand versionCommand = new SqlCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + TVTSchedulerVersion.ToString() + ";");
                    // The UPDATE has no WHERE clause, so every row in databaseVersion gets the new
                    // number, although the read at the top looked only at the first row. The
                    // number is joined into the SQL text rather than passed as a parameter. It is
                    // a fixed local value, so the statement text is the same on every run.
                    versionCommand.Connection = myConnection;
                    versionCommand.ExecuteNonQuery();
                    versionCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                if (e.Message != null)
                {

                    // The logged line puts a fixed prefix before the exception message. The same
                    // message is also stored in error below, so a failure shows up both in the
                    // debug log and in the error member.
                    AjouteDebugSQL("Connect SQL error:" + e.Message);
                }
                // error is assigned only on failure, so a successful call leaves in place whatever
                // message an earlier call stored.
                error = e.Message;
            }
        }

    }
}
