/*
 * Keeps a local database's schema, backup files and media rows up to date.
 * updateDatabaseDefinitionCE reads a version row and, when it is missing or below 110, adds tables
 * and columns over the given CE connection and then writes 110. backupDatabaseCE first calls a
 * cleanup routine and then copies the database file into a backups folder under a name stamped
 * with today's date; cleanBackupDatabaseCE prunes older copies that follow the same naming
 * pattern. The MediaItems methods each open and close their own SqlConnection. They map result
 * rows through getMediaItemSQL and report failures only through AjouteDebugSQL and the error
 * field.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Data;
using System.Collections.Generic;
using System.Net.Mail;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Brings the embedded database schema up to version 110. It reads the first row of
        /// databaseVersion. If that row is missing or holds a lower version, it runs the table and
        /// column creation steps below and then stores 110.
        /// </summary>
        public void updateDatabaseDefinitionCE(ref SqlCeConnection myConnection)
        {
            string query;

            query = "SELECT * FROM databaseVersion;";
            SqlCeCommand myCommand = new SqlCeCommand(query);
            myCommand.Connection = myConnection;
            int currentDatabaseVersion = 110;
            // Starts at 0, so a row whose version column is null still counts as lower than 110
            // and triggers the upgrade.
            int databaseVersion = 0;
            // okMAJ is the only switch for the upgrade block below: 1 runs it and 0 skips it.
            int okMAJ = 0;
            SqlCeDataReader myReader = myCommand.ExecuteReader();
            if (myReader.Read())
            {
                string key1 = myReader["version"].ToString();
                // The version number is read by ordinal 1, not through the column name used on the
                // line above. For example, a stored 100 gives 100 < 110 and sets okMAJ, while 110
                // or more leaves okMAJ at 0 and the method does nothing further.
                if (!myReader.IsDBNull(1)) databaseVersion = myReader.GetInt32(1);
                if (databaseVersion < currentDatabaseVersion)
                {
                    okMAJ = 1;
                }

            }
            else
            {
                // need to add the first record; it holds 0 until the steps below have run
                query = "INSERT INTO databaseVersion([version]) VALUES (";
                query = query + "'0');";
                myCommand = new SqlCeCommand(query);
                myCommand.Connection = myConnection;
                // Once this row exists, a later call takes the Read branch instead of inserting
                // another row, even if the upgrade below throws part way.
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                okMAJ = 1;
            }

            // This block runs only while the version is missing or lower; the version is written
            // at its end, so a step that throws leaves it for the next call. After the row holds
            // 110, later calls skip it entirely. Any table or column added to this list
            // therefore needs a higher currentDatabaseVersion, or databases already at 110 never
            // receive it.
            if (okMAJ == 1)
            {
                // This UPDATE has no WHERE clause, so every mainOptions row has bufMemo1 reset to
                // an empty string whenever the upgrade block runs.
                query = "UPDATE mainOptions SET mainOptions.[bufMemo1]=?;";
                myCommand = new SqlCeCommand(query);
                myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Same reset for every usersOptions row.
                query = "UPDATE usersOptions SET usersOptions.[bufMemo1]=?;";
                myCommand = new SqlCeCommand(query);
                myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Each createFieldCE call gives the table name, the column name and the SQL type
                // text exactly as written, for example INT, NVARCHAR(255), NVARCHAR(4000) or
                // DATETIME.
                createFieldCE(ref myConnection, "users", "flag", "INT");
                // A table introduced by createTableCE, always with "compteur" as its second
                // argument, is listed before any createFieldCE call for that same table.
                createTableCE(ref myConnection, "userProfiles", "compteur");
                createFieldCE(ref myConnection, "userProfiles", "profile", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "userProfiles", "profileName", "NVARCHAR(255)");

            createTableCE(ref myConnection, "Serveurs", "compteur");
            createFieldCE(ref myConnection, "Serveurs", "Company", "NVARCHAR(255)");
            createFieldCE(ref myConnection, "Serveurs", "key1", "NVARCHAR(255)");
            createFieldCE(ref myConnection, "Serveurs", "key2", "NVARCHAR(255)");
            createFieldCE(ref myConnection, "Serveurs", "URL", "NVARCHAR(255)");
            // The column name "Last Connexion" contains a space, so SQL that reads or writes it
            // needs the identifier in brackets, spelled exactly as here.
            createFieldCE(ref myConnection, "Serveurs", "Last Connexion", "NVARCHAR(255)");
            createFieldCE(ref myConnection, "Serveurs", "Problem", "INT");
                // Companies gets a column here without any createTableCE call for it in this
                // method. The same holds for users, MediaItems, jobs and ScheduleLevels further
                // down.
                createFieldCE(ref myConnection, "Companies", "key1", "INT");

                createFieldCE(ref myConnection, "users", "startingLevelTemplates1", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "users", "Admin", "INT");
                createFieldCE(ref myConnection, "users", "referencedUser", "INT");
                createFieldCE(ref myConnection, "users", "startingLevelDatabase", "INT");
                createFieldCE(ref myConnection, "users", "startingLevelTemplates1b", "INT");

                createTableCE(ref myConnection, "Applications", "compteur");
                createFieldCE(ref myConnection, "Applications", "company_ID", "INT");
                createFieldCE(ref myConnection, "Applications", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Applications", "Bdds", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Applications", "Level", "INT");
                createFieldCE(ref myConnection, "Applications", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Applications", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Applications", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Applications", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Applications", "Param5", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Applications", "dirType", "INT");

                // ApplicationItems and MMessageItems receive the same columns, except that
                // MMessageItems also gets the DATETIME column dt; Applications and MMessages
                // likewise receive identical column lists.
                createTableCE(ref myConnection, "ApplicationItems", "compteur");
                createFieldCE(ref myConnection, "ApplicationItems", "dashboard", "INT");
                createFieldCE(ref myConnection, "ApplicationItems", "type1", "INT");
                createFieldCE(ref myConnection, "ApplicationItems", "mid", "INT");
                createFieldCE(ref myConnection, "ApplicationItems", "order1", "INT");

                createFieldCE(ref myConnection, "ApplicationItems", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "ApplicationItems", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "ApplicationItems", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "ApplicationItems", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "ApplicationItems", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "ApplicationItems", "Param5", "NVARCHAR(4000)");

                createTableCE(ref myConnection, "MMessages", "compteur");
                createFieldCE(ref myConnection, "MMessages", "company_ID", "INT");
                createFieldCE(ref myConnection, "MMessages", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "MMessages", "Bdds", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "MMessages", "Level", "INT");
                createFieldCE(ref myConnection, "MMessages", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessages", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessages", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessages", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessages", "Param5", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessages", "dirType", "INT");

                createTableCE(ref myConnection, "MMessageItems", "compteur");
                createFieldCE(ref myConnection, "MMessageItems", "dashboard", "INT");
                createFieldCE(ref myConnection, "MMessageItems", "type1", "INT");
                createFieldCE(ref myConnection, "MMessageItems", "mid", "INT");
                createFieldCE(ref myConnection, "MMessageItems", "order1", "INT");

                createFieldCE(ref myConnection, "MMessageItems", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "MMessageItems", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessageItems", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessageItems", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessageItems", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessageItems", "Param5", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "MMessageItems", "dt", "DATETIME");

                createFieldCE(ref myConnection, "users", "dashboardNum", "INT");
                createTableCE(ref myConnection, "Languages", "compteur");
                createFieldCE(ref myConnection, "Languages", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Languages", "extension", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Languages", "Default", "INT");
                createFieldCE(ref myConnection, "Languages", "filename", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Languages", "order1", "INT");
                createFieldCE(ref myConnection, "users", "startingLevelDashboard", "INT");
                createFieldCE(ref myConnection, "users", "startingLevelCommands", "INT");
                createFieldCE(ref myConnection, "users", "startingLevelMD", "INT");
                // scheduledJobs holds three DATETIME range and run columns plus lastExecuted, next
                // to the integer recurType and recurInterval.
                createTableCE(ref myConnection, "scheduledJobs", "compteur");
                createFieldCE(ref myConnection, "scheduledJobs", "company_ID", "INT");
                createFieldCE(ref myConnection, "scheduledJobs", "level", "INT");
                createFieldCE(ref myConnection, "scheduledJobs", "name", "NVARCHAR(255)"); 
                createFieldCE(ref myConnection, "scheduledJobs", "type", "INT");
                createFieldCE(ref myConnection, "scheduledJobs", "recurType", "INT");
                createFieldCE(ref myConnection, "scheduledJobs", "recurInterval", "INT");
                createFieldCE(ref myConnection, "scheduledJobs", "beginDate", "DATETIME");
                createFieldCE(ref myConnection, "scheduledJobs", "endDate", "DATETIME");
                createFieldCE(ref myConnection, "scheduledJobs", "jobDate", "DATETIME");
                createFieldCE(ref myConnection, "scheduledJobs", "lastExecuted", "DATETIME");
                createFieldCE(ref myConnection, "scheduledJobs", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "scheduledJobs", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "scheduledJobs", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "scheduledJobs", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "scheduledJobs", "Param5", "NVARCHAR(4000)");
                // This is the encoded column that updateMediaItemsEncodedSQL sets and
                // getMediaItemSQL reads at ordinal 20, although those methods use a SqlConnection
                // rather than this CE connection.
                createFieldCE(ref myConnection, "MediaItems", "encoded", "INT");
                createFieldCE(ref myConnection, "jobs", "user", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "users", "startingLevelMessage", "INT");
                createFieldCE(ref myConnection, "users", "param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "users", "param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "users", "param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "users", "param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "users", "param5", "NVARCHAR(4000)");
                // Licences only gets Param1 to Param3, unlike the five Param columns of the other
                // tables in this list.
                createTableCE(ref myConnection, "Licences", "compteur");
                createFieldCE(ref myConnection, "Licences", "Level", "INT");
                createFieldCE(ref myConnection, "Licences", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Licences", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Licences", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Licences", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "ScheduleLevels", "ParamSL1", "NVARCHAR(4000)");

                createTableCE(ref myConnection, "bookingElt", "compteur"); 
                createFieldCE(ref myConnection, "bookingElt", "company_ID", "INT");
                createFieldCE(ref myConnection, "bookingElt", "filename", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "mode", "INT");  // mode
                createFieldCE(ref myConnection, "bookingElt", "mode1", "INT");  // mode
                createFieldCE(ref myConnection, "bookingElt", "Description", "NVARCHAR(4000)"); 
                createFieldCE(ref myConnection, "bookingElt", "nbreJours", "INT"); 
                createFieldCE(ref myConnection, "bookingElt", "nbreJours1", "INT"); 
                createFieldCE(ref myConnection, "bookingElt", "url", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "user", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "password", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "logoID", "INT"); 
                createFieldCE(ref myConnection, "bookingElt", "logo", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "calendarNum", "INT"); 
                createFieldCE(ref myConnection, "bookingElt", "TVTKeyID", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "TVTKeyRoomListG", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "bookingElt", "Flags1", "INT");
                createFieldCE(ref myConnection, "bookingElt", "Flags2", "INT");  
                createFieldCE(ref myConnection, "bookingElt", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "bookingElt", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "bookingElt", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "bookingElt", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "bookingElt", "Param5", "NVARCHAR(4000)");
                createTableCE(ref myConnection, "Site", "compteur"); 
                // Site gets a plain INT column named bookingElt and Room a plain INT column named
                // site; no constraint between the tables is declared here.
                createFieldCE(ref myConnection, "Site", "bookingElt", "INT");
                createFieldCE(ref myConnection, "Site", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Site", "Description", "NVARCHAR(4000)"); 
                createFieldCE(ref myConnection, "Site", "Flags1", "INT");
                createFieldCE(ref myConnection, "Site", "Flags2", "INT");  
                createFieldCE(ref myConnection, "Site", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Site", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Site", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Site", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Site", "Param5", "NVARCHAR(4000)");
                createTableCE(ref myConnection, "Room", "compteur"); 
                createFieldCE(ref myConnection, "Room", "site", "INT");
                createFieldCE(ref myConnection, "Room", "name", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "Description", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Room", "calendarName", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "calendarID", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "user", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "password", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "type", "INT");
                createFieldCE(ref myConnection, "Room", "capacity", "INT");
                createFieldCE(ref myConnection, "Room", "Flags1", "INT");
                createFieldCE(ref myConnection, "Room", "Flags2", "INT");
                createFieldCE(ref myConnection, "Room", "logoID", "INT");
                createFieldCE(ref myConnection, "Room", "logo", "NVARCHAR(255)");
                createFieldCE(ref myConnection, "Room", "mid", "INT");
                createFieldCE(ref myConnection, "Room", "order", "INT"); 
                createFieldCE(ref myConnection, "Room", "Param1", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Room", "Param2", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Room", "Param3", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Room", "Param4", "NVARCHAR(4000)");
                createFieldCE(ref myConnection, "Room", "Param5", "NVARCHAR(4000)");

                // masterLevel on MediaItems is read by getMediaItemSQL at ordinal 21.
                createFieldCE(ref myConnection, "MediaItems", "masterLevel", "INT");
                createFieldCE(ref myConnection, "users", "headLevelDesigns", "INT");
                createFieldCE(ref myConnection, "users", "headLevelVideos", "INT");
                createFieldCE(ref myConnection, "users", "headLevelTemplates", "INT");
                createFieldCE(ref myConnection, "users", "headLevelDatabase", "INT");
                createFieldCE(ref myConnection, "users", "headLevelTemplates1b", "INT");
                createFieldCE(ref myConnection, "users", "headLevel", "INT");
                createFieldCE(ref myConnection, "ScheduleLevels", "masterLevel", "INT");
                createFieldCE(ref myConnection, "users", "bookingConfigurationNum", "INT");

                // This UPDATE has no WHERE clause either, so every row in databaseVersion becomes
                // 110, not only the first row read above.
                query = "UPDATE databaseVersion SET databaseVersion.[version]=" + currentDatabaseVersion.ToString() + ";";
                myCommand = new SqlCeCommand(query);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }

        }
        /// <summary>
        /// Deletes all but one of the dated backup copies found from three to thirty days ago,
        /// keeping the oldest one found. Copies from today and the two previous days are never
        /// looked at. Any exception is logged and swallowed.
        /// </summary>
        public void cleanBackupDatabaseCE(string databasePath, string databaseName)
        {
            try
            {
                List<string> databaseNames = new List<string>();

                DateTime today = DateTime.Now;

                // With no dot in databaseName, pos is -1 and Substring(0, -1) throws, so the catch
                // logs the error and nothing is deleted. With several dots only the last one
                // splits: "a.b.sdf" gives namePart "a.b".
                int pos = databaseName.LastIndexOf(".");
                string databaseExtension = databaseName.Substring(pos + 1);
                string namePart = databaseName.Substring(0, pos);

                // Starting two days back makes the loop's first subtraction land on three days
                // ago.
                TimeSpan day = new TimeSpan(2, 0, 0, 0, 0);
                today = today.Subtract(day);

                // The 28 passes cover three to thirty days ago, newest first, so databaseNames
                // ends up ordered from newest to oldest.
                for (int day1 = 0; day1 < 28; day1++)
                {

                    day = new TimeSpan(1, 0, 0, 0, 0);
                    today = today.Subtract(day);

                    // The name uses TVT.extDB rather than the extension split off databaseName,
                    // which matches the names backupDatabaseCE writes.
                    string dataBaseBak = namePart + "-" + today.ToString("yyyy-MM-dd") + "." + TVT.extDB;

                    string backup_path = databasePath + "\\backups\\" + dataBaseBak;

                    if (TVT.isFileExist(backup_path))
                    {
                        databaseNames.Add(backup_path);
                    }

                }

                // Every found file except the last, which is the oldest, is deleted. For example,
                // copies from 3, 10 and 25 days ago leave only the 25-day one, and a single match
                // is kept.
                if (databaseNames.Count > 1)
                {
                    for (int i = 0; i < databaseNames.Count - 1; i++)
                    {
                        // A failed delete jumps to the catch, so the remaining files in the list
                        // are left in place.
                        System.IO.File.Delete(databaseNames[i]);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // The message prefix is the same one backupDatabaseCE uses, so the log does not
                // tell the two methods apart.
                TVT.AjouteDebug("backupDatabase error:" + ex.Message);
                return;
            }



        }
        /// <summary>
        /// Makes at most one copy per calendar day, to backups\namePart-yyyy-MM-dd plus "." and
        /// TVT.extDB. The cleanup call runs outside the try, so an exception from it reaches the
        /// caller; failures inside the try are only logged.
        /// </summary>
        public void backupDatabaseCE(string databasePath, string databaseName)
        {
            // clean previous bases
            cleanBackupDatabase(databasePath, databaseName);

            try
            {

                // DateTime.Now is local time, so the stamped day follows the machine's clock and
                // time zone.
                DateTime today = DateTime.Now;

                int pos = databaseName.LastIndexOf(".");
                string databaseExtension = databaseName.Substring(pos + 1);
                string namePart = databaseName.Substring(0, pos);

                // For databaseName "data.sdf" this builds "data-" followed by today's yyyy-MM-dd,
                // then "." and TVT.extDB.
                string dataBaseBak = namePart + "-" + today.ToString("yyyy-MM-dd") + "." + TVT.extDB;

                string backup_path = databasePath + "\\backups\\" + dataBaseBak;
                string f = databasePath + "\\" + databaseName;

                // If today's copy already exists nothing is copied, so changes made later the same
                // day are not captured until a call on a following day.
                if (!TVT.isFileExist(backup_path))
                {
                    TVT.creeTousDirectory(backup_path);
                    // The source is databasePath and databaseName joined with a backslash. The
                    // overwrite flag is true, but the check above means the target was just seen
                    // as absent.
                    System.IO.File.Copy(f, backup_path, true);
                }

            }
            catch (System.Exception ex)
            {
                TVT.AjouteDebug("backupDatabase error:" + ex.Message);
                return;
            }
        }
        /// <summary>
        /// Sets MediaItems.encoded to level for the row whose compteur matches. It opens a fresh
        /// connection and closes it on every call, and it returns nothing.
        /// </summary>
        public void updateMediaItemsEncodedSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            try
            {
                // Writes go through myConnectionString, while the search methods below read
                // through myConnectionStringRead.
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string query;

                    // If no row has this compteur, ExecuteNonQuery affects zero rows and nothing
                    // is reported.
                    query = "UPDATE MediaItems SET MediaItems.[encoded]=@level WHERE ((MediaItems.[compteur])=@compteur);";

                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = compteur;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (System.Exception ex)
            {

                // The exception is logged and not rethrown, so the caller cannot tell whether the
                // update took place.
                AjouteDebugSQL("updateMediaItemsEncodedCE error: " + ex.Message);

            }
            finally
            {
                // The finally block closes and disposes the connection whether the update
                // succeeded or threw.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }

        /// <summary>
        /// Maps the reader's current row into a new MediaItems. The caller must already have called
        /// Read; this method never advances the reader.
        /// </summary>
        public MediaItems getMediaItemSQL(ref SqlDataReader myReader)
        {
            MediaItems t = new MediaItems();

            // Ordinals follow the column order returned by SELECT * FROM MediaItems. A null column
            // leaves that field at whatever new MediaItems() set, and ordinal 12 is never read. A
            // type mismatch in this block throws out to the caller's catch.
            if (!myReader.IsDBNull(0)) t.compteur = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) t.type = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) t.level = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) t.name = myReader.GetString(3);
            if (!myReader.IsDBNull(4)) t.dirType = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) t.title = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) t.description = myReader.GetString(6);
            if (!myReader.IsDBNull(7)) t.subtype = myReader.GetString(7);
            if (!myReader.IsDBNull(8)) t.sizex = myReader.GetInt32(8);
            if (!myReader.IsDBNull(9)) t.sizey = myReader.GetInt32(9);
            if (!myReader.IsDBNull(10)) t.lastModified = myReader.GetDateTime(10);
            if (!myReader.IsDBNull(11)) t.company_ID = myReader.GetInt32(11);
            if (!myReader.IsDBNull(13)) t.duration = myReader.GetInt32(13);
            if (!myReader.IsDBNull(14)) t.paramSEI = myReader.GetString(14);
            if (!myReader.IsDBNull(15)) t.condSEI = myReader.GetString(15);
            if (!myReader.IsDBNull(16)) t.descriptionRTF = myReader.GetString(16);
            if (!myReader.IsDBNull(17)) t._typeIDRens = myReader.GetInt32(17);
            if (!myReader.IsDBNull(18)) t.realName = myReader.GetString(18);
            if (!myReader.IsDBNull(19)) t.created = myReader.GetDateTime(19);
            if (!myReader.IsDBNull(20)) t.encoded = myReader.GetInt32(20);
            if (!myReader.IsDBNull(21)) t.masterLevel = myReader.GetInt32(21);
            if (!myReader.IsDBNull(22)) t.Param6 = myReader.GetString(22);
            if (!myReader.IsDBNull(23)) t.canvaId = myReader.GetString(23);
            if (!myReader.IsDBNull(24)) t.createdBy = myReader.GetString(24);
            if (!myReader.IsDBNull(25)) t.lastModifiedBy = myReader.GetString(25);
            if (!myReader.IsDBNull(26)) t.nameForSearch = myReader.GetString(26);

            // Archive fields - only read when the query returns them
            try
            {
                // The FieldCount checks let a result of 27 columns skip these fields. Inside the
                // try, the first getter that throws stops the rest: a failure at 28 leaves
                // archivedDate, archiveType, archivedBy and archivedByEmail unset.
                if (myReader.FieldCount > 27 && !myReader.IsDBNull(27)) t.archived = myReader.GetBoolean(27);
                if (myReader.FieldCount > 28 && !myReader.IsDBNull(28)) t.archivedDate = myReader.GetDateTime(28);
                if (myReader.FieldCount > 29 && !myReader.IsDBNull(29)) t.archiveType = myReader.GetInt32(29);
                if (myReader.FieldCount > 30 && !myReader.IsDBNull(30)) t.archivedBy = myReader.GetInt32(30);
                if (myReader.FieldCount > 31 && !myReader.IsDBNull(31)) t.archivedByEmail = myReader.GetString(31);
            }
            catch
            {
                // Ignore errors - some queries may not have all fields
            }

            // This is set after every field assignment, so the returned object always has change
            // false.
            t.change = false;

            return t;
        }

        /// <summary>
        /// Returns the compteur of the first non-archived row with this level and type whose name
        /// matches case-insensitively. It returns 0 when nothing matches or an error occurs.
        /// </summary>
        public int chercheMediaItemIDFromNameSQL(string name,int level,int type, bool includeArchived = false)
        {
            int compteur = 0;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {

                    myConnection.Open();

                    string query;

                    // Name matching is not done in SQL. Every row of this level and type is read
                    // and mapped, and the loop compares names in C#. ORDER BY compteur makes the
                    // lowest matching compteur win.
                    query = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value =type;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        MediaItems t = getMediaItemSQL(ref myReader);

                        // Check archive filter explicitly
                        if (!includeArchived && t.archived)
                        {
                            continue; // Skip archived items unless explicitly requested
                        }

                        // String.Compare treats two nulls as equal, so a null name matches the
                        // first row whose name column was null.
                        if (String.Compare(t.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            compteur = t.compteur;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();

                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                // error keeps the message for later inspection, and the method still returns 0,
                // the same value as "not found".
                error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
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

            return compteur;
        }
        /// <summary>
        /// Runs the same search as chercheMediaItemIDFromNameSQL but returns the whole mapped
        /// object. It returns null when nothing matches or an error occurs.
        /// </summary>
        public MediaItems chercheMediaItemFromNameSQL(string name, int level, int type, bool includeArchived = false)
        {
            MediaItems t = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {

                    myConnection.Open();

                    string query;

                    // Every candidate row is fully mapped before its name is checked, so one row
                    // with unexpected column types aborts the whole search through the catch, and
                    // the method returns null.
                    query = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        MediaItems t1 = getMediaItemSQL(ref myReader);

                        // Check archive filter explicitly
                        if (!includeArchived && t1.archived)
                        {
                            continue; // Skip archived items unless explicitly requested
                        }

                        if (String.Compare(t1.name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The returned object is the one getMediaItemSQL built, with change
                            // already false.
                            t = t1;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();

                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                // On failure t stays null, so the caller sees the same result as "no match".
                error = "chercheMediaItemIDFromNameSQL error=" + ex.Message;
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

            return t;
        }

        /// <summary>
        /// Finds the first non-archived row with this level and type whose title equals name, or
        /// equals name without its last extension, ignoring case. It returns null when nothing
        /// matches or an error occurs.
        /// </summary>
        public MediaItems chercheMediaItemFromTitleSQL(string name, int level, int type, bool includeArchived = false)
        {
            MediaItems trouve = null;

            SqlConnection myConnection = null;
            try
            {
                // For "intro.mp4", nameExtLess is "intro". With no dot, or with the dot at
                // position 0 as in ".mp4", it stays empty and only the exact comparison is used. A
                // null name throws here, so the catch runs and the method returns null.
                string nameExtLess = "";
                int pos = name.LastIndexOf('.');
                if (pos != -1)
                {
                    nameExtLess = name.Substring(0,pos);
                }
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {

                    myConnection.Open();

                    string query;

                    query = "SELECT * FROM MediaItems WHERE (((MediaItems.level)=@level) AND ((MediaItems.type)=@type)) ORDER BY MediaItems.compteur;";

                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@level", System.Data.SqlDbType.Int).Value = level;
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        MediaItems t1 = getMediaItemSQL(ref myReader);
                        if (t1 != null)
                        {
                            // Check archive filter explicitly
                            if (!includeArchived && t1.archived)
                            {
                                continue; // Skip archived items unless explicitly requested
                            }

                            // Both comparisons are made row by row in compteur order. A
                            // lower-compteur row titled "intro" therefore wins over a later row
                            // titled "intro.mp4" when searching for "intro.mp4".
                            if (String.Compare(t1.title, name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                trouve = t1;
                                break;
                            }
                            if (nameExtLess != "")
                            {
                                if (String.Compare(t1.title, nameExtLess, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    trouve = t1;
                                    break;
                                }
                            }
                        }

                    }
                    myReader.Close();
                    myReader.Dispose();

                    myCommand.Dispose();
                }

            }
            catch (System.Exception ex)
            {
                // The message is stored in error and logged, and trouve stays null.
                error = "chercheMediaItemIDFromTitleSQL error=" + ex.Message;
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

            return trouve;
        }
    }
}
