/*
 * Reads and writes rows of a SQL Server Compact database in the userProfiles, Serveurs and
 * ScheduleLevels tables, and removes linked Schedules through detruitScheduleCE. Every method
 * except ScheduleLevelsDelete1CE opens its own SqlCeConnection. The license and level list queries
 * use myConnectionStringRead and the writes use myConnectionString. Each of these methods closes
 * and disposes its connection in a finally block. Apart from ScheduleLevelsDelete1CE, exceptions
 * are not rethrown: the message goes into the shared error field and to TVT.AjouteDebug, so
 * callers see an empty list, a 0 id or no change. Insert methods return the new row's identity by
 * running Select @@Identity on the same command after the insert, and when TVT.traceDuration is
 * true each method logs its elapsed milliseconds.
 */
using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region SQLdbSchedulerLevels1CE

        /// <summary>
        /// Inserts one userProfiles row and returns its identity value, or 0 when opening,
        /// inserting or reading the identity threw. Null or empty arguments are stored as empty
        /// strings, never as NULL.
        /// </summary>
        public int TVTUserProfilePersonaliseAddProfileCE(string profile, string profileName)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int maxID = 0;
            // Masking with Int32.MaxValue clears the sign bit, so the start value is not negative
            // even when TickCount has wrapped to negative values; a raw -5, for example, becomes
            // 2147483643. The end reading is masked the same way before subtracting.
            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            string sql = "";

            try
            {
                // Writes use myConnectionString; the two list readers in this class open
                // myConnectionStringRead instead.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The two ? markers are filled in the order the parameters are added below,
                    // profile first and then profileName, so the Add calls must stay in column
                    // order when this text changes.
                    sql = @"INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                    sql = sql + @"?,";
                    sql = sql + @"?);";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);

                    // Null and "" are both bound as an empty string with a fixed size of 255.
                    if (profile == null || profile == "")
                    {
                        myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The declared parameter size is (length + 1) * 2; for "abc" that is (3 +
                        // 1) * 2 = 8.
                        int l = profile.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@profile", System.Data.SqlDbType.NVarChar, l * 2).Value = profile;
                    }

                    if (profileName == null || profileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = profileName.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@profileName", System.Data.SqlDbType.NVarChar, l * 2).Value = profileName;
                    }

                    // The connection is attached only after all parameters exist and must be set
                    // before ExecuteNonQuery runs.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    //get last ID
                    sql = @"Select @@Identity";
                    // Swapping the text on the same command keeps the same open connection, so
                    // Select @@Identity reports the identity created by the insert that just ran.
                    myCommand.CommandText = sql;
                    // ExecuteScalar hands back the identity as an object; Convert.ToInt32 turns it
                    // into the id this method returns.
                    maxID = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed: the message stays in the shared error field until a
                // later failure overwrites it. maxID is still 0 if the identity was never read,
                // even when the insert itself had already succeeded.
                error = ex.Message;
                TVT.AjouteDebug("TVTUserProfilePersonaliseAddProfileCE error=" + error);
            }
            finally
            {
                // Runs after success and failure alike; Close is only needed when Open got as far
                // as opening, and Dispose releases the connection object in both cases.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration == true)
            {
                // Elapsed time is the masked end tick minus the masked start tick; a start of 1000
                // and an end of 1250 logs 250ms.
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + tickDiff.ToString() + "ms");
            }

            return maxID;

        }

        /// <summary>
        /// Deletes the userProfiles row whose compteur equals id; an id with no matching row
        /// removes nothing and raises no error.
        /// </summary>
        public void TVTUserProfilePersonaliseDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // id is placed straight into the WHERE text as a number, so no parameters are
                    // attached to this command.
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand("DELETE FROM userProfiles WHERE (((userProfiles.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // As in the other methods, failure only sets error and logs; the caller gets no
                // signal from the void return.
                error = ex.Message;
                TVT.AjouteDebug("TVTUserProfilePersonaliseDeleteCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("TVTUserProfilePersonaliseDelete: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }

        // Licenses

        public List<SLicense> getSLicenseListCE()
        {
            // Collects every Serveurs row ordered by Company. On an exception the rows read before
            // it are still returned, so an empty list can mean either an empty table or a failed
            // query.
            List<SLicense> scheduleLicenses = new List<SLicense>();

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                // This is the read connection string, unlike the writers below.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // SELECT * makes the ordinals below depend on the table's column order: 0
                    // compteur, 1 Company, 2 key1, 3 key2, 4 URL, 5 LastConnexion, 6 Problem.
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"SELECT * FROM Serveurs ORDER BY Serveurs.Company;");
                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        SLicense sl = new SLicense();

                        // Each column is copied only when it is not NULL; a NULL leaves that field
                        // at the value a new SLicense starts with.
                        if (!myReader.IsDBNull(0))
                        {
                            sl.compteur = myReader.GetInt32(0);
                        }

                        if (!myReader.IsDBNull(1))
                        {
                            sl.Company = myReader.GetString(1);
                        }

                        if (!myReader.IsDBNull(2))
                        {
                            sl.key1 = myReader.GetString(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            sl.key2 = myReader.GetString(3);
                        }

                        if (!myReader.IsDBNull(4))
                        {
                            sl.URL = myReader.GetString(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            // LastConnexion is read with GetString, so the column must hold text;
                            // GetString on another column type throws, which ends the loop through
                            // the catch block.
                            sl.LastConnexion = myReader.GetString(5);
                        }

                        if (!myReader.IsDBNull(6))
                        {
                            sl.Problem = myReader.GetInt32(6);
                        }

                        // No filtering is applied, so every row read ends up in the list.
                        scheduleLicenses.Add(sl);
                    }
                    // The reader is closed on the success path before the finally block closes its
                    // connection.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getSLicenseListCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickDiff.ToString() + "ms");
            }
            return scheduleLicenses;
        }

        /// <summary>
        /// Writes Company, key1, key2, URL and Problem back to the Serveurs row whose compteur
        /// equals sl.compteur. LastConnexion is not part of the update, and a compteur with no row
        /// changes nothing.
        /// </summary>
        public void SLicenseUpdateProfileCE(SLicense sl)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Problem and compteur are ints written into the SQL text; the four ? markers
                    // are filled in the order Company, key1, key2, URL by the Add calls below.
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"UPDATE Serveurs" +
                    @" SET Serveurs.[Company]=?,Serveurs.[key1]=?,Serveurs.[key2]=?,Serveurs.[URL]=?,Serveurs.[Problem]='" + sl.Problem.ToString() + "'" +
                    @" WHERE ((Serveurs.compteur)=" + sl.compteur.ToString() + ");");

                    // A null or empty value overwrites the stored column with an empty string
                    // instead of leaving the old value in place.
                    if (sl.Company == null || sl.Company == "")
                    {
                        myCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.Company.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@Company", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.Company;
                    }

                    if (sl.key1 == null || sl.key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // Same sizing rule as the other strings: a 10-character key1 is declared
                        // as (10 + 1) * 2 = 22.
                        int l = sl.key1.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.key1;
                    }

                    if (sl.key2 == null || sl.key2 == "")
                    {
                        myCommand.Parameters.Add("@key2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.key2.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@key2", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.key2;
                    }

                    if (sl.URL == null || sl.URL == "")
                    {
                        myCommand.Parameters.Add("@URL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.URL.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@URL", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.URL;
                    }

                    // All four parameters must be added before this point, since the command runs
                    // right after the connection is attached.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The update is not retried; error keeps the message and the caller's SLicense is
                // left as passed in.
                error = ex.Message;
                TVT.AjouteDebug("SLicenseUpdateProfileCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }

        /// <summary>
        /// Creates a Serveurs row with only Company and key1 filled and returns its identity, or 0
        /// when an exception was caught. The other columns get whatever the table supplies for an
        /// insert without them.
        /// </summary>
        public int SLicenseAddProfileCE(string company, string key1)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int maxID = 0;
            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            string sql = "";

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Column order here, Company then key1, matches the order of the Add calls
                    // below.
                    sql = @"INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    sql = sql + @"?,";
                    sql = sql + @"?);";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);

                    // A null or empty company is stored as an empty string, so the new row's
                    // Company is never NULL from this method.
                    if (company == null || company == "")
                    {
                        myCommand.Parameters.Add("@company", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = company.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@company", System.Data.SqlDbType.NVarChar, l * 2).Value = company;
                    }

                    if (key1 == null || key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = key1.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@key1", System.Data.SqlDbType.NVarChar, l * 2).Value = key1;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    //get last ID
                    sql = @"Select @@Identity";
                    myCommand.CommandText = sql;
                    // The identity comes from the insert above on this same connection, read
                    // before the connection is closed in finally.
                    maxID = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // If the insert succeeded but the identity read threw, the row exists while the
                // method still returns 0.
                TVT.AjouteDebug("SLicenseAddProfileCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + tickDiff.ToString() + "ms");
            }

            return maxID;
        }

        /// <summary>
        /// Deletes one Serveurs row by compteur; a missing id removes nothing and raises no error.
        /// </summary>
        public void SLicenseDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the numeric id goes into the text, so this command carries no
                    // parameters.
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"DELETE FROM Serveurs WHERE (((Serveurs.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Failure is reported only through error and the debug log.
                TVT.AjouteDebug("SLicenseDeleteCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("SLicenseDelete: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }


        // Schedule Levels

        public List<ScheduleLevels> getScheduleLevelsListCE(int company_ID, TVTUser user)
        {
            // Returns one company's schedule levels, filtered for the given user. If the filtered
            // list is empty, it inserts a root "Master Level" row and returns that row alone.
            List<ScheduleLevels> scheduleLevels = new List<ScheduleLevels>();

            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                // The read connection is used first; it is swapped for a write connection only
                // when the fallback insert is needed.
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Rows arrive in ascending compteur order, and the returned list keeps that
                    // order.
                    string sql = @"SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + @")) ORDER BY ScheduleLevels.compteur;";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader();
                    // Ordinals follow the table's column order: 0 compteur, 1 level, 2 name, 3
                    // description, 4 company_ID, 5 paramSL, 6 paramSL1, 7 masterLevel.
                    while (myReader.Read())
                    {
                        ScheduleLevels sl = new ScheduleLevels();

                        if (!myReader.IsDBNull(0))
                        {
                            sl.compteur = myReader.GetInt32(0);
                        }

                        if (!myReader.IsDBNull(1))
                        {
                            // level holds the parent's compteur. ScheduleLevelsAddSubLevelCE
                            // stores its master argument here, ScheduleLevelsDelete1CE looks up
                            // children by this column, and 0 marks the root row created below.
                            sl.level = myReader.GetInt32(1);
                        }

                        if (!myReader.IsDBNull(2))
                        {
                            sl.name = myReader.GetString(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            sl.description = myReader.GetString(3);
                        }

                        if (!myReader.IsDBNull(4))
                        {
                            sl.company_ID = myReader.GetInt32(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            sl.paramSL = myReader.GetString(5);
                        }

                        if (!myReader.IsDBNull(6))
                        {
                            sl.paramSL1 = myReader.GetString(6);
                        }

                        if (!myReader.IsDBNull(7))
                        {
                            sl.masterLevel = myReader.GetInt32(7);
                        }

                        // Rows with level 0 are always kept. Other rows are kept when user is null
                        // or user.headLevel is 0, or else only when masterLevel equals headLevel.
                        // With headLevel 5, a row with masterLevel 5 stays and one with
                        // masterLevel 7 is dropped.
                        bool addSL = true;
                        if (sl.level != 0 && user != null && user.headLevel != 0)
                        {
                            if (sl.masterLevel != user.headLevel) addSL = false;
                        }
                        if (addSL == true)
                        {
                            scheduleLevels.Add(sl);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // An empty list means no level-0 row was read for this company and any other
                    // rows it has were filtered out; in that case a new root row is inserted.
                    if (scheduleLevels.Count == 0)
                    {

                        //2024-09-09 if the scheduleLevels list is empty, insert a level 0
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            // The read connection is closed and disposed before it is replaced,
                            // because the variable is reassigned below and the finally block only
                            // sees the newer connection.
                            myConnection.Close();
                        }
                        myConnection.Dispose();

                        //recreate a new connexion
                        myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                        // The newly opened connection uses the write connection string and is the
                        // one cleaned up by finally.
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            //insert new level0
                            sql = @"INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                            sql = sql + @"?,";
                            // level is written as the literal '0' and company_ID goes into the
                            // text; only the name travels as a parameter.
                            sql = sql + @"'0',";
                            sql = sql + @"'" + company_ID.ToString() + @"');";

                            myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                            // The root name is fixed, and it fits within the declared size of 50.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            //return master levl
                            sql = @"Select @@Identity";
                            // Reusing the command on this open connection makes @@Identity return
                            // the compteur of the root row just inserted.
                            myCommand.CommandText = sql;

                            // The returned object mirrors the inserted row without reading it
                            // back; paramSL, paramSL1 and masterLevel stay at their ScheduleLevels
                            // defaults.
                            ScheduleLevels sl = new ScheduleLevels();
                            sl.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            sl.level = 0;
                            sl.name = "Master Level";
                            sl.description = "";
                            sl.company_ID = company_ID;
                            scheduleLevels.Add(sl);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the fallback insert throws, the list comes back empty and error holds the
                // message.
                error = ex.Message;
                TVT.AjouteDebug("getScheduleLevelsListCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + tickDiff.ToString() + "ms");
            }
            return scheduleLevels;
        }

        /// <summary>
        /// Sets the name of the ScheduleLevels row with compteur id. The name is bound as given,
        /// with no null or empty substitution, and is declared with size 50.
        /// </summary>
        public void ScheduleLevelsRenameCE(int id, string name)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = @"UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";
                    sql = sql + @" WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    // The SQL text is logged with its ? marker, so the new name itself does not
                    // appear in this log line.
                    TVT.AjouteDebug("ScheduleLevelsRename:" + sql);

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("ScheduleLevelsRenameCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }

        /// <summary>
        /// Writes name, description, paramSL, paramSL1 and masterLevel from sl to the row
        /// identified by sl.compteur. level and company_ID are not part of the update.
        /// </summary>
        public void ScheduleLevelsUpdateCE(ScheduleLevels sl)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // masterLevel and compteur are written into the text; the four ? markers are
                    // filled in the order name, description, paramSL, paramSL1 by the Add calls
                    // below.
                    string sql = @"UPDATE ScheduleLevels SET ScheduleLevels.[name]=?,ScheduleLevels.[description]=?,ScheduleLevels.[paramSL]=?,ScheduleLevels.[paramSL1]=?,ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "'";
                    sql = sql + @" WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    TVT.AjouteDebug("ScheduleLevelsRename:" + sql);

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                    // name is bound as given with size 50; unlike the other three strings, it gets
                    // no empty-string substitution.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = sl.name;

                    if (sl.description == null || sl.description == "")
                    {
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The result of valideLongueur replaces sl.description on the caller's
                        // object before binding, so the caller afterwards holds the value that was
                        // written.
                        sl.description = valideLongueur(sl.description, 255);
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255).Value = sl.description;
                    }

                    // A null or empty paramSL is written as an empty string; otherwise the usual
                    // (length + 1) * 2 size is declared.
                    if (sl.paramSL == null || sl.paramSL == "")
                    {
                        myCommand.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.paramSL.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.paramSL;
                    }

                    if (sl.paramSL1 == null || sl.paramSL1 == "")
                    {
                        myCommand.Parameters.Add("@paramSL1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.paramSL1.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@paramSL1", System.Data.SqlDbType.NVarChar, l * 2).Value = sl.paramSL1;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // The caller's sl may already have a changed description even when the update
                // itself failed.
                TVT.AjouteDebug("ScheduleLevelsUpdateCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }

        // check the level to delete (if it contains other level or not) to delete it.
        public void ScheduleLevelsDelete1CE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int id)
        {
            // Deletes level id and everything under it, depth first, on a connection the caller
            // has already opened. First the rows whose level equals id are deleted recursively,
            // then the schedules whose SLevel is id, then the row itself. With no try/catch, any
            // exception goes to the caller. For 10 with children 11 and 12, and 13 under 11, rows
            // go in the order 13, 11, 12, then 10.
            List<int> ids = new List<int>() { };
            // Child ids are gathered into a list and the reader is closed before any recursive
            // call, so each nested query and delete runs after this reader has finished.
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id.ToString() + ");");
            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                int sID = 0;
                if (!myReader.IsDBNull(0))
                {
                    sID = myReader.GetInt32(0);
                }

                // NULL or 0 ids are skipped, so no recursive call is made for id 0.
                if (sID != 0)
                {
                    ids.Add(sID);
                }
            }
            myReader.Close();
            myReader.Dispose();

            // Children are removed before this level's own schedules and row, so a parent row is
            // deleted only after everything below it.
            for (int i = 0; i < ids.Count; i++)
            {
                ScheduleLevelsDelete1CE(ref myConnection, ids[i]);
            }

            //delete all schedules linked to this level
            ids = new List<int>() { };
            // Schedules are handled with the same collect-then-close pattern: ids whose SLevel is
            // this level are gathered first, then each is passed to detruitScheduleCE on the same
            // connection.
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");");
            myCommand.Connection = myConnection;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                int sID = 0;
                if (!myReader.IsDBNull(0))
                {
                    sID = myReader.GetInt32(0);
                }

                if (sID != 0)
                {
                    ids.Add(sID);
                }
            }
            myReader.Close();
            myReader.Dispose();

            for (int i = 0; i < ids.Count; i++)
            {
                detruitScheduleCE(ref myConnection, ids[i]);
            }


            // The level's own row is removed last, after its sub-levels and linked schedules.
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(@"DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id.ToString() + "));");
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Entry point for deleting a level tree. It opens a write connection, runs the recursive
        /// delete on it, and catches an exception from any depth. No transaction is opened here, so
        /// rows deleted before a failure stay deleted.
        /// </summary>
        public void ScheduleLevelsDeleteCE(int id)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;

            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The connection is passed by ref down through every recursive call, so the
                    // whole tree is processed on this single open connection.
                    ScheduleLevelsDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("ScheduleLevelsDeleteCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a sub-level and returns its identity, or 0 when an exception was caught. master
        /// goes into the level column as the parent's compteur and masterLevel into masterLevel.
        /// </summary>
        public int ScheduleLevelsAddSubLevelCE(int company_ID, int master, string name, string paramSL, int masterLevel)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int maxID = 0;
            int tickStart = System.Environment.TickCount & System.Int32.MaxValue;

            string sql = "";

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    sql = @"INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                    sql = sql + @"?,";
                    // master, masterLevel and company_ID are written into the text as quoted
                    // numbers; the two ? markers are filled in the order name, then paramSL.
                    sql = sql + @"'" + master.ToString() + @"',";
                    sql = sql + @"'" + masterLevel.ToString() + @"',";
                    sql = sql + @"?,";
                    sql = sql + @"'" + company_ID.ToString() + @"');";
                    // The log line records the parent id and the name before any null
                    // substitution, so a null name appears as nothing after "name:".
                    TVT.AjouteDebug("ScheduleLevelsAddSubLevel:" + master.ToString() + " name:" + name);

                    // A null name becomes "" so the parameter value is never null; the declared
                    // size stays at 50.
                    if (name == null) name = "";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = name;

                    // paramSL follows the same rule as elsewhere: empty for null or "", otherwise
                    // (length + 1) * 2, so "ab" is declared as 6.
                    if (paramSL == null || paramSL == "")
                    {
                        myCommand.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = paramSL.Length;
                        l = l + 1;
                        myCommand.Parameters.Add("@paramSL", System.Data.SqlDbType.NVarChar, l * 2).Value = paramSL;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    //get last ID
                    sql = @"Select @@Identity";
                    myCommand.CommandText = sql;
                    // The returned id is the new row's compteur, which callers can pass as master
                    // when adding a deeper sub-level.
                    maxID = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevelCE error=" + error);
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

            if (TVT.traceDuration == true)
            {
                int tickDiff = (System.Environment.TickCount & System.Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + tickDiff.ToString() + "ms");
            }

            return maxID;
    
        }

        #endregion //SQLdbSchedulerLevels1CE
    }
}
