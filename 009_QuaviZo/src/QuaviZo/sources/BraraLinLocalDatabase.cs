/*
 * Maintains the program's local database: it upgrades the schema of an OLE DB database, keeps
 * dated file backups, checks and repairs SQL Server Compact files, logs a company in and creates a
 * company's options. The upgrade method compares a stored version number with a target and, when
 * it is behind, runs a long fixed list of column and table additions before writing the new
 * number. backupDatabase first prunes older backups through cleanBackupDatabase, then copies the
 * live file at most once per day. The SQL Server Compact methods share the instance's
 * myConnectionString and report failures through the error field and TELREVEX.AjouteDebug.
 * CreateOptionsCE inserts an options row before saving and reloading options through chargeOptions
 * and sauveOptions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Data.SqlServerCe;
using System.Configuration;
using System.Data.Common;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Brings an OLE DB database up to the schema version held in newVersion on the caller's
        /// open connection. It reads the first row of databaseVersion; when there is none, or its
        /// stored number is lower, it runs every createField and createTable step below and then
        /// records the new number. When the stored number already equals or exceeds newVersion it
        /// changes nothing. Any exception stops at the failing step, skips the version update and
        /// is only logged, so the next call starts the whole list again.
        /// </summary>
        public void updateDatabaseDefinition(ref System.Data.OleDb.OleDbConnection myConnection)
        {
            try
            {
                string commandSelected;
                System.Data.OleDb.OleDbCommand cmd;
                // Target schema number. Steps added to the list below only reach databases already
                // stored at this number if the number is raised too, because those databases skip
                // the list.
                int newVersion = 110;
                // Stays 0 when databaseVersion has no row or its value is DB null, which forces
                // the upgrade.
                int newVersionBase = 0;
                // Set to 1 when the upgrade list must run: either the stored number is behind or
                // the version row was just created.
                int change;
                System.Data.OleDb.OleDbDataReader myReader;
                commandSelected = "SELECT * FROM databaseVersion;";
                cmd = new System.Data.OleDb.OleDbCommand(commandSelected);
                cmd.Connection = myConnection;
                myReader = cmd.ExecuteReader();
                change = 0;
                if (myReader.Read())
                {
                    string d = myReader["version"].ToString();
                    // The compared value is taken from the second column by position, not by the
                    // name "version", so it depends on the column order of databaseVersion.
                    if (!myReader.IsDBNull(1)) { newVersionBase = myReader.GetInt32(1); }
                    // Example: stored 105 gives 105 < 110, so change becomes 1 and the final
                    // UPDATE writes 110. Stored 110 leaves change at 0 and the method does nothing
                    // further.
                    if (newVersionBase < newVersion)
                    {
                        change = 1;
                    }
                }
                else
                {
                    string mySQL;
                    System.Data.OleDb.OleDbCommand myCommand;
                    // A row holding 0: the UPDATE after the steps below sets the version.
                    mySQL = "INSERT INTO databaseVersion([version]) VALUES (";
                    // newVersionBase is still 0 here, so the value is written as the quoted text
                    // '0'.
                    mySQL = mySQL + "'" + newVersionBase.ToString() + "');";
                    myCommand = new System.Data.OleDb.OleDbCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // A freshly inserted row always leads to the upgrade, and since newVersionBase
                    // is 0 the version UPDATE at the end also runs.
                    change = 1;
                }
                // The whole list runs whatever the stored version was, so each call may meet a
                // database that already has some of these columns and tables.
                if (change == 1)
                {
                    System.Data.OleDb.OleDbCommand cmd2;
                    // Field and table types use OLE DB type names such as Memo, Long, Yes/No,
                    // datetime and Text(n). Order matters: a createTable call comes before the
                    // createField calls for that new table.
                    createField(ref myConnection, "Companies", "key", "Memo");
                    createField(ref myConnection, "MediaItems", "company_ID", "Long");
                    createField(ref myConnection, "MediaItems", "flag", "Yes/No");
                    createField(ref myConnection, "MediaItems", "Duration", "Long");
                    createField(ref myConnection, "MediaItems", "paramSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "condSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "descriptionRTF", "Memo");
                    createField(ref myConnection, "MediaItems", "typeIDRens", "Long");
                    createField(ref myConnection, "MediaItems", "realName", "Text(255)");
                    createField(ref myConnection, "MediaItems", "created", "datetime");
                    createField(ref myConnection, "MediaItems", "encoded", "Long");
                    createField(ref myConnection, "ScheduleElements", "paramSE", "Memo");
                    createField(ref myConnection, "ScheduleElementItems", "order", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "condSEI", "Memo");
                    createField(ref myConnection, "ScheduleElementItems", "duration", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "paramSEI", "Memo");
                    // createTable is given the table name and one column name, compteur here; the
                    // table's other columns are added by the createField calls that follow.
                    createTable(ref myConnection, "ScheduleGroups", "compteur");
                    createField(ref myConnection, "ScheduleGroups", "level", "Long");
                    createField(ref myConnection, "ScheduleGroups", "name", "Text(50)");
                    createField(ref myConnection, "ScheduleGroups", "company_ID", "Long");
                    createField(ref myConnection, "ScheduleGroups", "dirType", "Long");
                    createField(ref myConnection, "ScheduleGroups", "Duration", "Long");
                    createField(ref myConnection, "ScheduleLevels", "paramSL", "Memo");
                    createField(ref myConnection, "mainOptions", "bufMemo1", "Memo");
                    createField(ref myConnection, "mainOptions", "bufMemo2", "Memo");
                    createField(ref myConnection, "usersOptions", "bufMemo1", "Memo");
                    createField(ref myConnection, "usersOptions", "bufMemo2", "Memo");
                    // No WHERE clause: bufMemo1 is set to an empty string on every row of
                    // mainOptions, right after the column has been added above. The value is bound
                    // positionally to the single "?" placeholder.
                    cmd2 = new OleDbCommand("UPDATE mainOptions SET mainOptions.[bufMemo1]=?;");
                    cmd2.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                    cmd2.Connection = myConnection;
                    cmd2.ExecuteNonQuery();
                    cmd2.Dispose();
                    // Same reset for every row of usersOptions.
                    cmd2 = new OleDbCommand("UPDATE usersOptions SET usersOptions.[bufMemo1]=?;");
                    cmd2.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                    cmd2.Connection = myConnection;
                    cmd2.ExecuteNonQuery();
                    cmd2.Dispose();
                    createField(ref myConnection, "users", "startingLevel", "Long");
                    createField(ref myConnection, "users", "rightString", "Memo");
                    // ScheduleGroups was created earlier in the list; these calls add more of its
                    // columns, so they depend on that earlier createTable having run.
                    createField(ref myConnection, "ScheduleGroups", "title", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "description", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "paramSEI", "Memo");
                    createField(ref myConnection, "ScheduleGroups", "condSEI", "Memo");
                    createField(ref myConnection, "users", "startingLevelDesigns", "Long");
                    createField(ref myConnection, "users", "startingLevelVideos", "Long");
                    createField(ref myConnection, "users", "startingLevelGroups", "Long");
                    createField(ref myConnection, "users", "startingLevelTemplates", "Long");
                    // RensCategory gets its first columns here and more further down, starting
                    // with catOrder.
                    createTable(ref myConnection, "RensCategory", "compteur");
                    createField(ref myConnection, "RensCategory", "catNum", "Long");
                    createField(ref myConnection, "RensCategory", "catName", "Text(50)");
                    createTable(ref myConnection, "jobs", "compteur");
                    createField(ref myConnection, "jobs", "typeJob", "Long");
                    createField(ref myConnection, "jobs", "doneJob", "Long");
                    createField(ref myConnection, "jobs", "errorJob", "Memo");
                    createField(ref myConnection, "jobs", "numID", "Long");
                    createField(ref myConnection, "jobs", "user", "Text(255)");
                    createField(ref myConnection, "jobs", "creationDate", "datetime");
                    createField(ref myConnection, "jobs", "effectiveDate", "datetime");
                    createField(ref myConnection, "jobs", "s1", "Text(255)");
                    createField(ref myConnection, "jobs", "s2", "Text(255)");
                    createField(ref myConnection, "jobs", "s3", "Text(255)");
                    createField(ref myConnection, "jobs", "s4", "Text(255)");
                    createField(ref myConnection, "jobs", "s5", "Text(255)");
                    createField(ref myConnection, "jobs", "s6", "Text(255)");
                    createField(ref myConnection, "jobs", "s7", "Text(255)");
                    createField(ref myConnection, "jobs", "s8", "Text(255)");
                    createField(ref myConnection, "jobs", "v1", "Long");
                    createField(ref myConnection, "jobs", "v2", "Long");
                    createField(ref myConnection, "jobs", "v3", "Long");
                    createField(ref myConnection, "jobs", "v4", "Long");
                    createField(ref myConnection, "jobs", "v5", "Long");
                    createField(ref myConnection, "jobs", "v6", "Long");
                    createField(ref myConnection, "jobs", "v7", "Long");
                    createField(ref myConnection, "jobs", "v8", "Long");
                    // Journal is created with IDMachine as its named column instead of compteur.
                    // ConnectCE later writes rows to Journal with user and connexionDate.
                    createTable(ref myConnection, "Journal", "IDMachine");
                    createField(ref myConnection, "Journal", "user", "Text(255)");
                    createField(ref myConnection, "Journal", "connexionDate", "datetime");
                    createField(ref myConnection, "Journal", "exitDate", "datetime");
                    createField(ref myConnection, "Journal", "param", "Text(255)");
                    createField(ref myConnection, "Journal", "val", "Long");
                    // JournalModif is created separately from Journal and has its own IDMachine
                    // column added as a Long.
                    createTable(ref myConnection, "JournalModif", "compteur");
                    createField(ref myConnection, "JournalModif", "IDMachine", "Long");
                    createField(ref myConnection, "JournalModif", "type", "Long");
                    createField(ref myConnection, "JournalModif", "numID", "Long");
                    createField(ref myConnection, "JournalModif", "lockDate", "datetime");
                    createField(ref myConnection, "JournalModif", "unlockDate", "datetime");
                    createField(ref myConnection, "JournalModif", "done", "Long");
                    createField(ref myConnection, "JournalModif", "user", "Text(255)");
                    createField(ref myConnection, "RensListeDef", "defaultValue", "Long");
                    createField(ref myConnection, "RensFields", "paramSEI", "Memo");
                    createTable(ref myConnection, "RensMemo", "compteur");
                    createField(ref myConnection, "RensMemo", "numID", "Long");
                    createField(ref myConnection, "RensMemo", "numeroChamp", "Long");
                    createField(ref myConnection, "RensMemo", "val", "Memo");
                    // Second group of RensCategory columns; the table must already exist from the
                    // createTable call above.
                    createField(ref myConnection, "RensCategory", "catOrder", "Long");
                    createField(ref myConnection, "RensCategory", "catColor", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX0", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX1", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX2", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX3", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX4", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX5", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX6", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX7", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX8", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX9", "Long");
                    createField(ref myConnection, "RensCategory", "bufVS0", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS1", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS2", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS3", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS4", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS5", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS6", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS7", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS8", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS9", "Text(255)");
                    createTable(ref myConnection, "userProfiles", "compteur");
                    createField(ref myConnection, "userProfiles", "profile", "Text(255)");
                    createField(ref myConnection, "userProfiles", "profileName", "Text(255)");
                    createTable(ref myConnection, "Serveurs", "compteur");
                    createField(ref myConnection, "Serveurs", "Company", "Text(255)");
                    createField(ref myConnection, "Serveurs", "key1", "Text(255)");
                    createField(ref myConnection, "Serveurs", "key2", "Text(255)");
                    createField(ref myConnection, "Serveurs", "URL", "Text(255)");
                    // The column name contains a space and is passed to createField as it stands.
                    createField(ref myConnection, "Serveurs", "Last Connexion", "Text(255)");
                    createField(ref myConnection, "Serveurs", "Problem", "Long");
                    // Companies.key1 and Companies.key are the columns ConnectCE reads after a
                    // successful name and password match.
                    createField(ref myConnection, "Companies", "key1", "Long");
                    createField(ref myConnection, "users", "startingLevelTemplates1", "Text(255)");
                    createField(ref myConnection, "users", "Admin", "Long");
                    createField(ref myConnection, "users", "referencedUser", "Long");
                    createField(ref myConnection, "users", "startingLevelDatabase", "Long");
                    createField(ref myConnection, "users", "startingLevelTemplates1b", "Long");
                    createTable(ref myConnection, "Applications", "compteur");
                    createField(ref myConnection, "Applications", "company_ID", "Long");
                    createField(ref myConnection, "Applications", "name", "Text(255)");
                    createField(ref myConnection, "Applications", "Bdds", "Text(255)");
                    createField(ref myConnection, "Applications", "Level", "Long");
                    createField(ref myConnection, "Applications", "Param1", "Memo");
                    createField(ref myConnection, "Applications", "Param2", "Memo");
                    createField(ref myConnection, "Applications", "Param3", "Memo");
                    createField(ref myConnection, "Applications", "Param4", "Memo");
                    createField(ref myConnection, "Applications", "Param5", "Memo");
                    createField(ref myConnection, "Applications", "dirType", "Long");
                    createTable(ref myConnection, "ApplicationItems", "compteur");
                    createField(ref myConnection, "ApplicationItems", "dashboard", "Long");
                    createField(ref myConnection, "ApplicationItems", "type", "Long");
                    createField(ref myConnection, "ApplicationItems", "mid", "Long");
                    createField(ref myConnection, "ApplicationItems", "order", "Long");
                    createField(ref myConnection, "ApplicationItems", "name", "Text(255)");
                    createField(ref myConnection, "ApplicationItems", "Param1", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param2", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param3", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param4", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param5", "Memo");
                    createField(ref myConnection, "users", "dashboardNum", "Long");
                    createTable(ref myConnection, "Languages", "compteur");
                    createField(ref myConnection, "Languages", "name", "Text(50)");
                    createField(ref myConnection, "Languages", "extension", "Text(50)");
                    createField(ref myConnection, "Languages", "Default", "Long");
                    createField(ref myConnection, "Languages", "filename", "Text(255)");
                    createField(ref myConnection, "Languages", "order", "Long");
                    createField(ref myConnection, "users", "startingLevelDashboard", "Long");
                    createField(ref myConnection, "users", "startingLevelCommands", "Long");
                    createField(ref myConnection, "users", "startingLevelMD", "Long");
                    createTable(ref myConnection, "scheduledJobs", "compteur");
                    createField(ref myConnection, "scheduledJobs", "company_ID", "Long");
                    createField(ref myConnection, "scheduledJobs", "level", "Long");
                    createField(ref myConnection, "scheduledJobs", "name", "Text(255)");
                    createField(ref myConnection, "scheduledJobs", "type", "Long");
                    createField(ref myConnection, "scheduledJobs", "recurType", "Long");
                    createField(ref myConnection, "scheduledJobs", "recurInterval", "Long");
                    createField(ref myConnection, "scheduledJobs", "beginDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "endDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "jobDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "lastExecuted", "datetime");
                    createField(ref myConnection, "scheduledJobs", "Param1", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param2", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param3", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param4", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param5", "Memo");
                    createTable(ref myConnection, "MMessages", "compteur");
                    createField(ref myConnection, "MMessages", "company_ID", "Long");
                    createField(ref myConnection, "MMessages", "name", "Text(255)");
                    createField(ref myConnection, "MMessages", "Bdds", "Text(255)");
                    createField(ref myConnection, "MMessages", "Level", "Long");
                    createField(ref myConnection, "MMessages", "Param1", "Memo");
                    createField(ref myConnection, "MMessages", "Param2", "Memo");
                    createField(ref myConnection, "MMessages", "Param3", "Memo");
                    createField(ref myConnection, "MMessages", "Param4", "Memo");
                    createField(ref myConnection, "MMessages", "Param5", "Memo");
                    createField(ref myConnection, "MMessages", "dirType", "Long");
                    createTable(ref myConnection, "MMessageItems", "compteur");
                    createField(ref myConnection, "MMessageItems", "dashboard", "Long");
                    createField(ref myConnection, "MMessageItems", "type", "Long");
                    createField(ref myConnection, "MMessageItems", "mid", "Long");
                    createField(ref myConnection, "MMessageItems", "order", "Long");
                    createField(ref myConnection, "MMessageItems", "name", "Text(255)");
                    createField(ref myConnection, "MMessageItems", "Param1", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param2", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param3", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param4", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param5", "Memo");
                    createField(ref myConnection, "MMessageItems", "dt", "datetime");
                    createField(ref myConnection, "users", "startingLevelMessage", "Long");
                    createField(ref myConnection, "users", "param1", "Memo");
                    createField(ref myConnection, "users", "param2", "Memo");
                    createField(ref myConnection, "users", "param3", "Memo");
                    createField(ref myConnection, "users", "param4", "Memo");
                    createField(ref myConnection, "users", "param5", "Memo");
                    createTable(ref myConnection, "Licences", "compteur");
                    createField(ref myConnection, "Licences", "Level", "Long");
                    createField(ref myConnection, "Licences", "name", "Text(255)");
                    createField(ref myConnection, "Licences", "Param1", "Memo");
                    createField(ref myConnection, "Licences", "Param2", "Memo");
                    createField(ref myConnection, "Licences", "Param3", "Memo");
                    createField(ref myConnection, "ScheduleLevels", "ParamSL1", "Memo");
                    createTable(ref myConnection, "bookingElt", "compteur");
                    createField(ref myConnection, "bookingElt", "company_ID", "Long");
                    createField(ref myConnection, "bookingElt", "filename", "Text(255)");
                    createField(ref myConnection, "bookingElt", "mode", "Long");
                    createField(ref myConnection, "bookingElt", "mode1", "Long");
                    createField(ref myConnection, "bookingElt", "Description", "Memo");
                    createField(ref myConnection, "bookingElt", "nbreJours", "Long");
                    createField(ref myConnection, "bookingElt", "nbreJours1", "Long");
                    createField(ref myConnection, "bookingElt", "url", "Text(255)");
                    createField(ref myConnection, "bookingElt", "user", "Text(255)");
                    createField(ref myConnection, "bookingElt", "password", "Text(255)");
                    createField(ref myConnection, "bookingElt", "logoID", "Long");
                    createField(ref myConnection, "bookingElt", "logo", "Text(255)");
                    createField(ref myConnection, "bookingElt", "calendarNum", "Long");
                    createField(ref myConnection, "bookingElt", "TELREVEXKeyID", "Text(255)");
                    createField(ref myConnection, "bookingElt", "TELREVEXKeyRoomListG", "Text(255)");
                    createField(ref myConnection, "bookingElt", "Flags1", "Long");
                    createField(ref myConnection, "bookingElt", "Flags2", "Long");
                    createField(ref myConnection, "bookingElt", "Param1", "Memo");
                    createField(ref myConnection, "bookingElt", "Param2", "Memo");
                    createField(ref myConnection, "bookingElt", "Param3", "Memo");
                    createField(ref myConnection, "bookingElt", "Param4", "Memo");
                    createField(ref myConnection, "bookingElt", "Param5", "Memo");
                    createTable(ref myConnection, "Site", "compteur");
                    createField(ref myConnection, "Site", "bookingElt", "Long");
                    createField(ref myConnection, "Site", "name", "Text(255)");
                    createField(ref myConnection, "Site", "Description", "Memo");
                    createField(ref myConnection, "Site", "Flags1", "Long");
                    createField(ref myConnection, "Site", "Flags2", "Long");
                    createField(ref myConnection, "Site", "Param1", "Memo");
                    createField(ref myConnection, "Site", "Param2", "Memo");
                    createField(ref myConnection, "Site", "Param3", "Memo");
                    createField(ref myConnection, "Site", "Param4", "Memo");
                    createField(ref myConnection, "Site", "Param5", "Memo");
                    createTable(ref myConnection, "Room", "compteur");
                    createField(ref myConnection, "Room", "site", "Long");
                    createField(ref myConnection, "Room", "name", "Text(255)");
                    createField(ref myConnection, "Room", "Description", "Memo");
                    createField(ref myConnection, "Room", "calendarName", "Text(255)");
                    createField(ref myConnection, "Room", "calendarID", "Text(255)");
                    createField(ref myConnection, "Room", "user", "Text(255)");
                    createField(ref myConnection, "Room", "password", "Text(255)");
                    createField(ref myConnection, "Room", "type", "Long");
                    createField(ref myConnection, "Room", "capacity", "Long");
                    createField(ref myConnection, "Room", "Flags1", "Long");
                    createField(ref myConnection, "Room", "Flags2", "Long");
                    createField(ref myConnection, "Room", "logoID", "Long");
                    createField(ref myConnection, "Room", "logo", "Text(255)");
                    createField(ref myConnection, "Room", "mid", "Long");
                    createField(ref myConnection, "Room", "order", "Long");
                    createField(ref myConnection, "Room", "Param1", "Memo");
                    createField(ref myConnection, "Room", "Param2", "Memo");
                    createField(ref myConnection, "Room", "Param3", "Memo");
                    createField(ref myConnection, "Room", "Param4", "Memo");
                    createField(ref myConnection, "Room", "Param5", "Memo");
                    createField(ref myConnection, "MediaItems", "masterLevel", "Long");
                    createField(ref myConnection, "users", "headLevelDesigns", "Long");
                    createField(ref myConnection, "users", "headLevelVideos", "Long");
                    createField(ref myConnection, "users", "headLevelTemplates", "Long");
                    createField(ref myConnection, "users", "headLevelDatabase", "Long");
                    createField(ref myConnection, "users", "headLevelTemplates1b", "Long");
                    createField(ref myConnection, "users", "headLevel", "Long");
                    createField(ref myConnection, "ScheduleLevels", "masterLevel", "Long");
                    createField(ref myConnection, "users", "bookingConfigurationNum", "Long");
                    // Checked again because change can also be 1 from the new-row branch; in both
                    // cases the stored number is below newVersion when the list runs.
                    if (newVersionBase < newVersion)
                    {
                        string myRead;
                        // The number is placed directly in the SQL text and applies to every row
                        // of databaseVersion.
                        myRead = "UPDATE databaseVersion SET databaseVersion.[version]=" + newVersion.ToString();
                        myRead = myRead + ";";
                        cmd2 = new System.Data.OleDb.OleDbCommand(myRead);
                        cmd2.Connection = myConnection;
                        cmd2.ExecuteNonQuery();
                        cmd2.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the caller continues with a partly upgraded schema
                // and the stored version unchanged.
                TELREVEX.AjouteDebug("updateDatabaseDefinition error:" + ex.Message);
            }
        }

        /// <summary>
        /// Removes older daily backups of databaseName from the backups folder under databasePath.
        /// It looks only at dates three to thirty days back, collects the files that exist from
        /// newest to oldest, and deletes all of them except the last one collected, which is the
        /// oldest found. Backups from today and the two previous days are never examined. Errors
        /// are caught and only logged.
        /// </summary>
        public void cleanBackupDatabase(string databasePath, string databaseName)
        {
            try
            {
                System.Collections.Generic.List<string> databaseList = new System.Collections.Generic.List<string>();
                DateTime myDate = System.DateTime.Now;
                // With no dot in databaseName, k is -1 and Substring(0, -1) throws; the catch then
                // logs the error and nothing is deleted.
                int k = databaseName.LastIndexOf(".");
                string kext = databaseName.Substring(k + 1);
                string knam = databaseName.Substring(0, k);
                // Starts two days back; the first loop pass subtracts one more day, so the first
                // date checked is three days before now.
                TimeSpan ps = new TimeSpan(2, 0, 0, 0, 0);
                myDate = myDate.Subtract(ps);
                // Twenty-eight passes, each one day earlier. Example: run on day D, the dates
                // checked are D-3 down to D-30.
                for (int i = 0; i < 28; i++)
                {
                    ps = new TimeSpan(1, 0, 0, 0, 0);
                    myDate = myDate.Subtract(ps);
                    string destDatabaseName;
                    // Backup names are the base name, a dash, the date as yyyy-MM-dd and
                    // TELREVEX.extDB, not the extension of databaseName. This must match the name
                    // backupDatabase writes.
                    destDatabaseName = knam + "-" + myDate.ToString("yyyy-MM-dd") + "." + TELREVEX.extDB;
                    string destPath = databasePath + "\\backups\\" + destDatabaseName;
                    if (TELREVEX.isFileExist(destPath))
                    {
                        databaseList.Add(destPath);
                    }
                }
                // A single found backup is kept; deletion needs at least two.
                if (databaseList.Count > 1)
                {
                    // Stops before the last index. Example: backups found for D-5, D-12 and D-20
                    // are listed in that order, so D-5 and D-12 are deleted and D-20 stays.
                    for (int i = 0; i < databaseList.Count - 1; i++)
                    {
                        System.IO.File.Delete(databaseList[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message text names backupDatabase although it comes from the cleanup.
                TELREVEX.AjouteDebug("backupDatabase error:" + ex.Message);
            }
        }

        /// <summary>
        /// Prunes old backups, then copies databasePath\databaseName to the backups folder under a
        /// name carrying today's date. Because the copy is skipped when that file already exists,
        /// repeated calls on the same day produce one backup. For typeDB 1 the database is
        /// compacted before copying.
        /// </summary>
        public void backupDatabase(string databasePath, string databaseName)
        {
            // cleans database backup directory
            cleanBackupDatabase(databasePath, databaseName);

            // backup database
            try
            {
                DateTime myDate = System.DateTime.Now;
                int k = databaseName.LastIndexOf(".");
                string kext = databaseName.Substring(k + 1);
                string knam = databaseName.Substring(0, k);
                string destDatabaseName;
                // Same naming as cleanBackupDatabase: base name, dash, yyyy-MM-dd date and
                // TELREVEX.extDB.
                destDatabaseName = knam + "-" + myDate.ToString("yyyy-MM-dd") + "." + TELREVEX.extDB;
                string destPath;
                destPath = databasePath + "\\backups\\" + destDatabaseName;
                string srcPath;
                srcPath = databasePath + "\\" + databaseName;
                // Existing file for today means today's backup is already done.
                if (!TELREVEX.isFileExist(destPath))
                {
                    if (TELREVEX.typeDB == 1)
                    {
                        try
                        {
                            SqlCeEngine ceEngine = new SqlCeEngine(myConnectionString);
                            // Compact with a null connection string compacts the database in
                            // place, so the copy below takes the compacted file.
                            ceEngine.Compact(null);
                            ceEngine.Dispose();
                        }
                        catch (Exception ex)
                        {
                            // A compaction failure is only recorded in error; the copy still runs
                            // on the uncompacted file.
                            this.error = ex.Message;
                        }
                    }
                    // Called with the full destination file path before copying into the backups
                    // folder.
                    TELREVEX.creeTousDirectory(destPath);
                    // Overwrite is true, though the check above means the destination did not
                    // exist a moment earlier.
                    System.IO.File.Copy(srcPath, destPath, true);
                }
            }
            catch (Exception ex)
            {
                // Copy and naming failures are logged and not rethrown, so the caller cannot tell
                // whether a backup was made except through the debug log.
                TELREVEX.AjouteDebug("backupDatabase error:" + ex.Message);
            }

        }

        /// <summary>
        /// Reports whether SQL Server Compact 4.0 can be used: its assembly must load by full
        /// strong name and its ADO.NET provider must be registered under the invariant name
        /// System.Data.SqlServerCe.4.0. Each failure it catches stores the message in error and
        /// returns false. Exception types other than those caught propagate to the caller.
        /// </summary>
        public bool IsV40Installed()
        {
            try
            {
                // A missing assembly raises FileNotFoundException; the loaded Assembly itself is
                // not used beyond this test.
                Assembly assembly = Assembly.Load("System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            catch (FileNotFoundException ex)
            {
                this.error = ex.Message;
                return false;
            }

            try
            {
                // GetFactory raises ConfigurationException or ArgumentException when the provider
                // is not registered in configuration.
                System.Data.Common.DbProviderFactory factory = System.Data.Common.DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
            }
            catch (ConfigurationException ex)
            {
                this.error = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                this.error = ex.Message;
                return false;
            }
            return true;

        }

        /// <summary>
        /// Checks the SQL Server Compact file named by myConnectionString and returns a text
        /// report. On a failed Verify it repairs by deleting corrupted rows, verifies again and
        /// returns the result; otherwise it returns an OK message and, when mode is true, also
        /// shrinks the file. Exceptions never escape: their messages are appended to the report.
        /// </summary>
        public string repairDatabaseCE(bool mode)
        {
            string retval = "";
            try
            {
                SqlCeEngine ceEngine = new SqlCeEngine(myConnectionString);
                if (!ceEngine.Verify())
                {
                    retval = "repairDatabaseCE: Database is corrupted.";
                    try
                    {
                        // DeleteCorruptedRows repairs by dropping rows that cannot be recovered,
                        // so data may be lost. A null connection string makes the repair work on
                        // the engine's own file.
                        ceEngine.Repair(null, System.Data.SqlServerCe.RepairOption.DeleteCorruptedRows);
                    }
                    catch (Exception ex)
                    {
                        retval = retval + "\r\nrepairDatabaseCE exception error:" + ex.Message;
                    }
                    // A second Verify decides the final line of the report, whether or not Repair
                    // threw.
                    if (!ceEngine.Verify())
                    {
                        retval += "\r\nalways corrupted";
                    }
                    else
                    {
                        retval += "\r\nNow Database is OK";
                    }
                    // Returns early, so the Shrink below never runs after a repair attempt.
                    return retval;
                }
                retval = "repairDatabaseCE: Database is OK";
                // Shrink only runs on a file that passed the first verification.
                if (mode) ceEngine.Shrink();
            }
            catch (Exception ex)
            {
                // retval is still empty if the failure happened before Verify, for example when
                // opening the engine, so the report then starts with a line break.
                retval = retval + "\r\nrepairDatabaseCE exception error2:" + ex.Message;
            }
            return retval;
        }

        /// <summary>
        /// Logs a company in against a SQL Server Compact database. It opens a connection, runs the
        /// CE schema update, looks up Companies by name and password and returns companyID as text,
        /// or "0" when no row matches or anything fails. On a match it sets prot from key1 and
        /// codeServer from key, adds a Journal row for the user and returns that row's identity in
        /// BDDID. The connection is always closed and disposed in finally.
        /// </summary>
        public string ConnectCE(string myPassword, string myCompany, ref int BDDID, string user, ref string codeServer, ref int prot)
        {
            // BDDID and prot are reset so the caller sees 0 on failure; codeServer is not reset
            // and keeps the caller's value when no company matches.
            error = null;
            string retval = "0";
            prot = 0;
            BDDID = 0;
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, keeping the tick value between 0
            // and Int32.MaxValue.
            int tck = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The schema update runs on every login, before the Companies query depends on
                    // its columns.
                    updateDatabaseDefinitionCE(ref myConnection);
                    string mySQL;
                    mySQL = "SELECT * FROM Companies WHERE ((Name=@name) AND (password=@password));";
                    TELREVEX.AjouteDebug("ConnectCE query=" + mySQL);
                    SqlCeCommand myCommand = new SqlCeCommand(mySQL);
                    // Null company name or password is replaced by an empty string rather than
                    // sent as null.
                    myCommand.Parameters.AddWithValue("@name", myCompany ?? "");
                    myCommand.Parameters.AddWithValue("@password", myPassword ?? "");
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // retval briefly holds key1 text; a value that myIntParse rejects is
                        // swallowed and prot stays 0.
                        retval = myReader["key1"].ToString();
                        try
                        {
                            prot = myIntParse(retval);
                        }
                        catch
                        {
                        }
                        // companyID replaces key1 as the value returned to the caller.
                        retval = myReader["companyID"].ToString();
                        // DBNull.ToString returns an empty string, so a null key column arrives
                        // here as "".
                        codeServer = myReader["key"].ToString();
                        if (codeServer == null)
                        {
                            codeServer = "";
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // Both a missing company and a failed query leave retval at "0", which skips
                    // the journal entry.
                    if (retval != "0")
                    {
                        // The login time goes into the SQL text as a quoted yyyy-MM-dd HH:mm:ss
                        // literal; only the user is a parameter.
                        string myDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        mySQL = "INSERT INTO Journal([user],[connexionDate]) VALUES (";
                        mySQL = mySQL + "?,";
                        mySQL = mySQL + "'" + myDateTime + "');";
                        myCommand = new SqlCeCommand(mySQL);
                        // A null user is stored as an empty string.
                        if (user == null)
                        {
                            myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // The same command object and connection are reused so that @@Identity
                        // returns the identity created by the Journal insert just above.
                        mySQL = "Select @@Identity";
                        myCommand.CommandText = mySQL;
                        BDDID = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                // On failure retval may already hold the companyID if the error came after the
                // match, for example during the journal insert.
                if (Ex.Message != null) TELREVEX.AjouteDebug("ConnectCE error:" + Ex.Message);
                error = Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }
            // Example: ticks of 1000 at start and 1250 here give a logged duration of 250 ms.
            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tck;
                TELREVEX.AjouteDebug("Connect: duration of SQL: " + duration.ToString() + "ms");
            }

            return retval;
        }

        /// <summary>
        /// Creates the option set for company_ID and returns it as loaded from the database. It
        /// first inserts a bare mainOptions row for the company, then either copies the options of
        /// masterCompany_ID or saves a default-constructed option object, and finally reloads the
        /// company's options with chargeOptions. The row insert must come first so that
        /// sauveOptions and chargeOptions have a row for this company.
        /// </summary>
        public everyWhereDatabase.TELREVEXOptionsEVW CreateOptionsCE(int company_ID, int masterCompany_ID)
        {
            SqlCeConnection myConnection = null;
            int tck = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL;
                    mySQL = "INSERT INTO mainOptions([company_ID]) VALUES (";
                    // company_ID is written into the SQL text as a quoted literal.
                    mySQL = mySQL + "'" + company_ID.ToString() + "');";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception Ex)
            {
                // An insert failure is logged but does not stop the save and reload steps below.
                this.error = Ex.Message;
                TELREVEX.AjouteDebug("CreateOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tck;
                TELREVEX.AjouteDebug("CreateOptions: duration of SQL: " + duration.ToString() + "ms");
            }

            everyWhereDatabase.TELREVEXOptionsEVW retOption = null;
            // A nonzero master ID means the new company starts from a copy of the master's saved
            // options; 0 means defaults.
            if (masterCompany_ID != 0)
            {
                retOption = chargeOptions(masterCompany_ID, false);
                sauveOptions(retOption, company_ID);
            }
            else
            {
                retOption = new everyWhereDatabase.TELREVEXOptionsEVW();
                sauveOptions(retOption, company_ID);
            }
            // Reloading after the save returns what was actually stored rather than the object
            // that was just saved.
            retOption = chargeOptions(company_ID, false);
            return retOption;
        }

    }
}
