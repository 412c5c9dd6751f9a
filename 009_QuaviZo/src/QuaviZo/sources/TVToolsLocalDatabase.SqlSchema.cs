/*
 * Brings a SQL Server database up to schema version 186, the number this code writes into
 * databaseVersion when it is done. Each call first blanks the name of certain MediaItems rows. It
 * then reads databaseVersion to decide whether the schema work must run: when the stored number is
 * below 186, when force is set, or when the table has no row at all. The schema work clears
 * bufMemo1 in two option tables, calls createTableSQL and createFieldSQL for each table and column
 * listed, and finally writes 186 into databaseVersion. Every command uses the one connection the
 * caller passes in, which must already be open; any exception ends the work at that step, is
 * logged through TVT.AjouteDebug and is stored in the error member.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Xml.Serialization;
using ChilkatSocket = Chilkat.Socket;
using Chilkat;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// The connection is taken by reference and that same reference is handed to createTableSQL
        /// and createFieldSQL; the method's own code only reads it. force makes the schema work run
        /// even when the stored version is already 186 or higher. With a stored 186, force false
        /// does nothing beyond the two MediaItems updates, while force true runs every step again.
        /// The method returns nothing and does not rethrow, so a caller can learn of a failure only
        /// from the error member or the debug log.
        /// </summary>
        public void updateDatabaseDefinitionSQL(ref SqlConnection myConnection, bool force)
        {
            // One try block covers the whole method, so the first command that throws stops all
            // later ones. Commands that already ran stay applied, because no transaction is set on
            // any of these commands.
            try
            {
                // One variable is reused for the first three commands; each of the first two is
                // disposed before it is pointed at the next one.
                SqlCommand myCommand;

                // This update and the next run on every call, before the version check and
                // whatever its result, so even a database already at 186 has these names blanked
                // each time. This one matches rows with type 1, dirType 1 and level 0; the next
                // matches type 0 with the same dirType and level. Rows of any other type keep
                // their name.
                myCommand = new SqlCommand("UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=1 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);");
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Same blanking for type 0. These two updates touch only name, type, dirType and
                // level, none of which is among the MediaItems columns added further down, so they
                // can safely run before the schema work.
                myCommand = new SqlCommand("UPDATE MediaItems SET MediaItems.[name]='' WHERE (MediaItems.[type]=0 AND MediaItems.[dirType]=1 AND MediaItems.[level]=0);");
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // SELECT * returns the table's columns in their stored order. That matters because
                // the version used in the decision below is read by ordinal, not by name.
                myCommand = new SqlCommand("SELECT * FROM databaseVersion;");
                myCommand.Connection = myConnection;

                // iVer is the schema version this code produces. It is both the threshold that
                // triggers the work and the value written back at the end, so raising it makes
                // every database whose stored value is below the new number rerun all the steps
                // below.
                int iVer = 186;
                // iVer1 holds the stored version. It stays 0 when the table is empty or the column
                // read is null, so both of those cases compare as below 186.
                int iVer1 = 0;
                // iTrue is set to 1 by whichever branch below needs the schema work; if it stays
                // 0, everything after the reader is skipped.
                int iTrue = 0;

                SqlDataReader myReader;
                // Only the first row is read. If databaseVersion held several rows, the others
                // would not affect the decision, though the final UPDATE writes to all of them.
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                   // check myReader
                    string bufW1;
                    // ToString on a DBNull value yields an empty string, so this read does not
                    // throw when the column is null. If the reader has no column named version,
                    // the indexer throws and the catch ends the method before any schema work.
                    bufW1 = myReader["version"].ToString();

                    // The decision reads ordinal 1, the second column of the SELECT * row, so it
                    // depends on the table's column order. IsDBNull is checked first because
                    // GetInt32 throws on a null value. GetInt32 also throws when that column is
                    // not a 32-bit integer, and the catch then ends the method with nothing
                    // changed apart from the two MediaItems updates.
                    if (!(myReader.IsDBNull(1)))
                    {
                        iVer1 = myReader.GetInt32(1);
                    }
                    // The reader is closed before any other command uses this connection. Unless
                    // the connection enables multiple active result sets, SqlConnection allows
                    // only one open reader at a time, and the following commands would otherwise
                    // fail.
                    myReader.Close();
                    myReader.Dispose();


                    // Example: a stored 150 with force false gives 150 < 186, so the work runs; a
                    // stored 186 or 200 skips it unless force is true. A null second column leaves
                    // iVer1 at 0, so the work runs too.
                    if (iVer1 < iVer || force)
                    {
                        // The new version is written only after the schema work below, so a step
                        // that throws leaves it for the next call.

                        iTrue = 1;
                    }
                }
                else
                {
                    // As in the other branch, the reader, empty here, is closed before the INSERT
                    // below uses the same connection.
                    myReader.Close();
                    myReader.Dispose();

                    // This is reached only when databaseVersion is empty. Its row holds 0 until the
                    // schema work below has run. The value is sent as a quoted string and SQL Server
                    // converts it to the column's type. iVer1 stays 0 and is logged as 0.
                    SqlCommand addCommand = new SqlCommand("INSERT INTO databaseVersion([version]) VALUES (" + "'0');");
                    // The INSERT runs before any schema step. If a later step throws, the row
                    // stays at 0 and the next call takes the first branch, where 0 < 186 reruns
                    // the work.
                    addCommand.Connection = myConnection;
                    addCommand.ExecuteNonQuery();
                    addCommand.Dispose();

                    // The empty-table case always triggers the schema work, whatever force says.
                    iTrue = 1;
                }

                // Everything from here to the version stamp runs only when one of the branches
                // above set the flag. The order is fixed: log line, option blanking, tables and
                // columns, then the version write.
                if (iTrue == 1)
                {
                  

                    // Example log text: "updateDatabaseDefinitionSQL TVTSchedulerVersion=186
                    // databaseVersion = 150". On a forced run the second number can equal or
                    // exceed 186.
                    TVT.AjouteDebug("updateDatabaseDefinitionSQL TVTSchedulerVersion=" + iVer.ToString() + " databaseVersion = " + iVer1.ToString());

                    // With no WHERE clause, bufMemo1 becomes an empty string in every row of
                    // mainOptions. This happens each time the schema work runs, forced runs
                    // included, and it happens before any column is added.
                    SqlCommand updateCommand3 = new SqlCommand("UPDATE mainOptions SET mainOptions.[bufMemo1]=@bufMemo1;");

                    // The parameter is declared as NVARCHAR with size 255. With an empty value the
                    // size has no effect on what is stored.
                    updateCommand3.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    updateCommand3.Connection = myConnection;
                    updateCommand3.ExecuteNonQuery();
                    updateCommand3.Dispose();

                    // Same blanking for every row of usersOptions, run after mainOptions. If the
                    // mainOptions update throws, the catch stops the method before usersOptions or
                    // any table below is touched.
                    SqlCommand updateCommand4 = new SqlCommand("UPDATE usersOptions SET usersOptions.[bufMemo1]=@bufMemo1;");

                    updateCommand4.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    updateCommand4.Connection = myConnection;
                    updateCommand4.ExecuteNonQuery();
                    updateCommand4.Dispose();


                    // Each table below is handled as a createTableSQL call followed by
                    // createFieldSQL calls for its columns, in that order, so the table is
                    // requested before any column is added to it. Every createTableSQL call passes
                    // "compteur" as its third argument. Because all steps run again on a forced
                    // call or after a partial failure, the helpers are also called for tables and
                    // columns that an earlier run already requested.
                    createTableSQL(ref myConnection, "userProfiles", "compteur");
                    createFieldSQL(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

                    // Names and types are passed exactly as written, so "Last Connexion" reaches
                    // createFieldSQL with its embedded space and each type string must be one SQL
                    // Server accepts.
                    createTableSQL(ref myConnection, "Serveurs", "compteur");
                    createFieldSQL(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Serveurs", "Problem", "INT");

                    // Companies receives a column without a createTableSQL call in this method, so
                    // this step depends on that table being present when createFieldSQL runs.
                    createFieldSQL(ref myConnection, "Companies", "key1", "INT");

                    // Applications and MMessages receive the same column list in the same order:
                    // company_ID, name, Bdds, Level, Param1 to Param5, and dirType.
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

                    // ApplicationItems and MMessageItems share dashboard, type1, mid, order1, name
                    // and Param1 to Param5; MMessageItems adds a DATETIME column, dt, at the end.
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

                    // Param columns in these groups are NVARCHAR(4000), the largest NVARCHAR
                    // length used anywhere in this method. The name columns use NVARCHAR(255).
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

                    // Languages gets five columns. One of them is named Default, and like every
                    // other name it is passed to createFieldSQL unchanged.
                    createTableSQL(ref myConnection, "Languages", "compteur");
                    createFieldSQL(ref myConnection, "Languages", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "Default", "INT");
                    createFieldSQL(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Languages", "order1", "INT");



                    // users is only extended here, with no createTableSQL call, and it gets 29
                    // columns, more than any other table in this method. They are requested in
                    // four groups: flags, starting levels and param1 to param5; six head levels; a
                    // further set ending in param8; and three final INT columns.
                    createFieldSQL(ref myConnection, "users", "flag", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "users", "Admin", "INT");
                    createFieldSQL(ref myConnection, "users", "referencedUser", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDatabase", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelTemplates1b", "INT");
                    createFieldSQL(ref myConnection, "users", "dashboardNum", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelDashboard", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelMessage", "INT");
                    // users spells its text columns in lower case, param1 to param8, while the
                    // other tables use Param1 to Param5; each name is passed exactly as written.
                    createFieldSQL(ref myConnection, "users", "param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param5", "NVARCHAR(4000)");

                    // The six headLevel columns are all INT, matching the INT type of the
                    // startingLevel columns above except startingLevelTemplates1, which is
                    // NVARCHAR(255).
                    createFieldSQL(ref myConnection, "users", "headLevelDesigns", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelVideos", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelTemplates", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelDatabase", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevelTemplates1b", "INT");
                    createFieldSQL(ref myConnection, "users", "headLevel", "INT");

                    // param6 to param8 extend the param1 to param5 above, giving users eight
                    // NVARCHAR(4000) columns in all.
                    createFieldSQL(ref myConnection, "users", "bookingConfigurationNum", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelCommands", "INT");
                    createFieldSQL(ref myConnection, "users", "startingLevelMD", "INT");
                    createFieldSQL(ref myConnection, "users", "param6", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param7", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "users", "param8", "NVARCHAR(4000)");

                    // userType, var1 and var2 are the last columns requested for users, so on a
                    // run that fails earlier they are not reached.
                    createFieldSQL(ref myConnection, "users", "userType", "INT");
                    createFieldSQL(ref myConnection, "users", "var1", "INT");
                    createFieldSQL(ref myConnection, "users", "var2", "INT");

                    // scheduledJobs has four DATETIME columns (beginDate, endDate, jobDate and
                    // lastExecuted) next to the INT columns recurType and recurInterval, followed
                    // by Param1 to Param5.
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



                    // MediaItems is only extended here; like users and Companies, it has no
                    // createTableSQL call in this method. The two name updates at the top of the
                    // method use none of the columns requested here.
                    createFieldSQL(ref myConnection, "MediaItems", "encoded", "INT");
                    createFieldSQL(ref myConnection, "MediaItems", "masterLevel", "INT");

                    // Param6 and canvaId use the type text rather than NVARCHAR(4000), so their
                    // values are not limited to 4000 characters.
                    createFieldSQL(ref myConnection, "MediaItems", "Param6", "text");
                    createFieldSQL(ref myConnection, "MediaItems", "canvaId", "text");

                    // createdBy and lastModifiedBy are NVARCHAR(255); RoomEvents later uses
                    // NVARCHAR(512) for its own lastModifiedBy.
                    createFieldSQL(ref myConnection, "MediaItems", "createdBy", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "MediaItems", "lastModifiedBy", "NVARCHAR(255)");


                    // jobs is another table this method only extends; the column name user is
                    // passed unchanged.
                    createFieldSQL(ref myConnection, "jobs", "user", "NVARCHAR(255)");

                    // Licences gets five columns and stops at Param3.
                    createTableSQL(ref myConnection, "Licences", "compteur");
                    createFieldSQL(ref myConnection, "Licences", "Level", "INT");
                    createFieldSQL(ref myConnection, "Licences", "name", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");

                    // ScheduleLevels is only extended, with one NVARCHAR(4000) column and two INT
                    // columns.
                    createFieldSQL(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "masterLevel", "INT");
                    createFieldSQL(ref myConnection, "ScheduleLevels", "FlagsWA", "INT");


                    // bookingElt is built from three groups of columns, 23 in all. Its Param6 at
                    // the end uses text, as do MediaItems.Param6 and Room.Param6.
                    createTableSQL(ref myConnection, "bookingElt", "compteur");
                    createFieldSQL(ref myConnection, "bookingElt", "company_ID", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "filename", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "mode", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "mode1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Description", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "nbreJours", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "nbreJours1", "INT");

                    // logoID as INT and logo as NVARCHAR(255) are added as a pair here, and the
                    // same pair is added to Room further down.
                    createFieldSQL(ref myConnection, "bookingElt", "url", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "user", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "password", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "logoID", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "logo", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "calendarNum", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");


                    // Flags1, Flags2 and Param1 to Param5 here follow the layout that Site and
                    // IPX800 repeat below.
                    createFieldSQL(ref myConnection, "bookingElt", "Flags1", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Flags2", "INT");
                    createFieldSQL(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "bookingElt", "Param6", "text");

                    // Site repeats the Description, Flags1, Flags2 and Param1 to Param5 pattern of
                    // bookingElt. It also has an INT column named bookingElt, and it gets three
                    // state columns at the end.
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

                    // Two of the three late Site columns are DATETIME values: capteurLastModified
                    // and ubeeStateLastModified. The third, ubeeState, is INT.
                    createFieldSQL(ref myConnection, "Site", "capteurLastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Site", "ubeeState", "INT");
                    createFieldSQL(ref myConnection, "Site", "ubeeStateLastModified", "DATETIME");

                    // IPX800 gets 17 columns. They use the same Description, Flags and Param
                    // layout as Site, plus a state with its DATETIME, two output and two input INT
                    // columns, and a DATETIME for those values.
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

                    // intput1 and intput2 are created with exactly this spelling, so any query on
                    // these columns must use the same names.
                    createFieldSQL(ref myConnection, "IPX800", "intput1", "INT");
                    createFieldSQL(ref myConnection, "IPX800", "intput2", "INT");

                    createFieldSQL(ref myConnection, "IPX800", "valslastModified", "DATETIME");


                    // Room gets 25 columns. Its site column is INT, while Computers.site further
                    // down is NVARCHAR(255).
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

                    // lastStat and lastError are DATETIME columns added after the Param block.
                    createFieldSQL(ref myConnection, "Room", "lastStat", "DATETIME");
                    createFieldSQL(ref myConnection, "Room", "lastError", "DATETIME");

                    createFieldSQL(ref myConnection, "Room", "signageName", "NVARCHAR(255)");

                    // Param6 uses text, as in bookingElt and MediaItems, so it is not capped at
                    // 4000 characters like Param1 to Param5.
                    createFieldSQL(ref myConnection, "Room", "Param6", "text");
                    createFieldSQL(ref myConnection, "Room", "occupied", "INT");

                    // roomStats has DATETIME columns startDate and endDate, and also separate INT
                    // columns hdeb, hfin, jour and jourM. evId is NVARCHAR(4000), while authorId,
                    // batId and solId are INT.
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



                    // capteurs gets 18 columns. ipx800ID and ipx800Port are plain INT columns,
                    // requested after the IPX800 table above.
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

                    // Floors uses NVARCHAR(512) for planName, planName2 and planMask, longer than
                    // the 255 used for name.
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
                    // planName2, planID2, planMask and planID3 come after Param5, so on each run
                    // they are requested after the Param columns.
                    createFieldSQL(ref myConnection, "Floors", "planName2", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID2", "INT");
                    createFieldSQL(ref myConnection, "Floors", "planMask", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "Floors", "planID3", "INT");

                    // CCFUniteNotables and CCFUniteNotables2 receive the same six columns;
                    // CCFUniteNotables3 and CCFUniteNotables4 add myorder as a seventh.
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

                    // The only column requested for CCF is dt, a DATETIME.
                    createTableSQL(ref myConnection, "CCF", "compteur");
                    createFieldSQL(ref myConnection, "CCF", "dt", "DATETIME");

                    // GCMSites stores all nine of its columns as NVARCHAR: fermetures and horaire
                    // at 4000 and the other seven at 255.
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

                    // GCMSiteUsers holds only two INT columns, idSite and idUser, so each row is a
                    // pair of ids.
                    createTableSQL(ref myConnection, "GCMSiteUsers", "compteur");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idSite", "INT");
                    createFieldSQL(ref myConnection, "GCMSiteUsers", "idUser", "INT");



                    // ressourcesTVT gets ten columns, with Flags as the last INT after Param1 to
                    // Param5.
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

                    // ressourcesMess gets twelve columns: four INT ids and a category first, then
                    // Type, Name, Param1 to Param5, and dt.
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

                    // logs and logsStats limit their Param columns to NVARCHAR(512) instead of
                    // 4000.
                    createTableSQL(ref myConnection, "logs", "compteur");
                    createFieldSQL(ref myConnection, "logs", "type", "INT");
                    createFieldSQL(ref myConnection, "logs", "idElt", "INT");
                    createFieldSQL(ref myConnection, "logs", "idUser", "INT");
                    createFieldSQL(ref myConnection, "logs", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "logs", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logs", "Param2", "NVARCHAR(512)");

                    // ScheduleGroups and Schedules each receive one DATETIME column, with
                    // different names, lastModified and lastModifiedDate. Neither table has a
                    // createTableSQL call in this method.
                    createFieldSQL(ref myConnection, "ScheduleGroups", "lastModified", "DATETIME");
                    createFieldSQL(ref myConnection, "Schedules", "lastModifiedDate", "DATETIME");

                    // databaseValidation gets eight columns; databaseName is NVARCHAR(512).
                    createTableSQL(ref myConnection, "databaseValidation", "compteur");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseLevelId", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "type", "INT");
                    createFieldSQL(ref myConnection, "databaseValidation", "databaseName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "databaseValidation", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "databaseValidation", "recordId", "INT");

                    // masterDBKeywords gets two columns, databaseID as INT and dbKeyword as
                    // NVARCHAR(255).
                    createTableSQL(ref myConnection, "masterDBKeywords", "compteur");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "masterDBKeywords", "dbKeyword", "NVARCHAR(255)");

                    // EmergencyTimes stops at Param4, after two INT ids and the DATETIME pair
                    // dtStart and dtEnd.
                    createTableSQL(ref myConnection, "EmergencyTimes", "compteur");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "databaseID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "recordID", "INT");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtStart", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "dtEnd", "DATETIME");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param1", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param2", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param3", "NVARCHAR(4000)");
                    createFieldSQL(ref myConnection, "EmergencyTimes", "Param4", "NVARCHAR(4000)");

                    // Computers and RoomEvents are the two tables in this method whose Param1 to
                    // Param5 are text instead of NVARCHAR(4000).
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
                    // compteurEVW is requested as INT in Computers, ComputersStates and
                    // ComputersProblems.
                    createFieldSQL(ref myConnection, "Computers", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "Computers", "dateCommande", "DATETIME");
                    createFieldSQL(ref myConnection, "Computers", "dateFinGarantie", "DATETIME");
                    createFieldSQL(ref myConnection, "Computers", "numeroSerie", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "numeroCommande", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "site", "NVARCHAR(255)");
                    createFieldSQL(ref myConnection, "Computers", "state", "INT");

                    // ComputersStates gets four columns: two INT counters, state and its DATETIME
                    // stateDate.
                    createTableSQL(ref myConnection, "ComputersStates", "compteur");
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurC", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "compteurEVW", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "state", "INT");
                    createFieldSQL(ref myConnection, "ComputersStates", "stateDate", "DATETIME");

                    // logsStats gets eight columns, four of them INT counters named compteur1 to
                    // compteur4.
                    createTableSQL(ref myConnection, "logsStats", "compteur");
                    createFieldSQL(ref myConnection, "logsStats", "idUser", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "dt", "DATETIME");
                    createFieldSQL(ref myConnection, "logsStats", "compteur1", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur2", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur3", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "compteur4", "INT");
                    createFieldSQL(ref myConnection, "logsStats", "Param1", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "logsStats", "Param2", "NVARCHAR(512)");

                    // ComputersProblems gets nine columns; mails is NVARCHAR(512), while infos and
                    // Param1 and Param2 are NVARCHAR(4000).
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

                    // MediasDatabases holds three INT columns: mediaId, dataBaseId and recordId.
                    createTableSQL(ref myConnection, "MediasDatabases", "compteur");
                    createFieldSQL(ref myConnection, "MediasDatabases", "mediaId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "dataBaseId", "INT");
                    createFieldSQL(ref myConnection, "MediasDatabases", "recordId", "INT");

                    // uniqueIDs holds two INT columns, uniqueId and userId.
                    createTableSQL(ref myConnection, "uniqueIDs", "compteur");
                    createFieldSQL(ref myConnection, "uniqueIDs", "uniqueId", "INT");
                    createFieldSQL(ref myConnection, "uniqueIDs", "userId", "INT");

                    // RoomEvents is the last table requested and gets 20 columns. eventId is
                    // NVARCHAR(4000), the same type as roomStats.evId.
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
                    // bookingId, siteId, siteName and roomName come after the Param columns, so
                    // they are the last columns requested on each run.
                    createFieldSQL(ref myConnection, "RoomEvents", "bookingId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "siteId", "INT");
                    createFieldSQL(ref myConnection, "RoomEvents", "siteName", "NVARCHAR(512)");
                    createFieldSQL(ref myConnection, "RoomEvents", "roomName", "NVARCHAR(512)");

                    // The UPDATE has no WHERE clause, so every row of databaseVersion gets the new
                    // value.
                    SqlCommand versionCommand = new SqlCommand("UPDATE databaseVersion SET databaseVersion.[version]=" + iVer.ToString() + ";");
                    // This stamp is reached only when every call above has returned without
                    // throwing. A run that started at a stored 150, or at the 0 inserted for an
                    // empty table, ends here with 186, so the next call without force does only
                    // the two MediaItems updates.
                    versionCommand.Connection = myConnection;
                    // The version is concatenated into the SQL text rather than passed as a
                    // parameter; since iVer is a local integer, the text is always a plain number
                    // such as 186.
                    versionCommand.ExecuteNonQuery();
                    versionCommand.Dispose();

                }

                
   
            }
            catch (Exception ex) { if (ex.Message != null) TVT.AjouteDebug("Connect SQL error:" + ex.Message); error = ex.Message; }
        } // end updateDatabaseDefinitionSQL
    }

}
