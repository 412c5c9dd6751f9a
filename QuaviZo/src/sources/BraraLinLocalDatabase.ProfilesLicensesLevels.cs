
/*
 * Reads and writes three SQL Server Compact tables (userProfiles, Serveurs and ScheduleLevels) and
 * cascades deletes into Schedules. Each public method opens its own connection: reads use
 * myConnectionStringRead and writes use myConnectionString. Each method except the recursive
 * ScheduleLevelsDelete1CE catches its exceptions, stores the message in the shared error field and
 * logs it through TELREVEX.AjouteDebug instead of throwing. It also logs the elapsed milliseconds
 * when TELREVEX.traceDuration is set. Insert methods read the new key back with @@Identity on the
 * same connection. Reading schedule levels creates a default master level when none is visible,
 * and deleting a level removes its child levels and their schedules depth-first over one shared
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;




using System.Text;

using System.Web;




namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region scheduleLevels

        /// <summary>
        /// Returns every userProfiles row, sorted by profileName, as TELREVEXUserProfilePersonalise
        /// objects. On any database error it returns the rows read so far, possibly none, and
        /// leaves the message in error.
        /// </summary>
        public List<TELREVEXUserProfilePersonalise> getTELREVEXUserProfilePersonaliseListCE()
        {
            List<TELREVEXUserProfilePersonalise> slist = new List<TELREVEXUserProfilePersonalise>();

            SqlCeConnection myConnection = null;

            // Masking with Int32.MaxValue clears the sign bit, so the start mark is never negative
            // even after TickCount has wrapped into negative values; the same mask is applied to
            // the end reading.
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Read-only queries use the separate read connection string; the insert, update
                // and delete methods below use myConnectionString.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * means the reader ordinals follow the table's column order: 0 is
                    // compteur, 1 profile, 2 profileName. Reordering the table's columns would
                    // shift these reads.
                    string sql = "SELECT * FROM userProfiles ORDER BY userProfiles.profileName;";
                    SqlCeCommand sqlCommand = new SqlCeCommand(sql);
                    sqlCommand.Connection = myConnection;
                    SqlCeDataReader myReader2 = sqlCommand.ExecuteReader();


                    // A NULL column is skipped, so the object keeps whatever default its
                    // constructor gives that property instead of receiving a value.
                    while (myReader2.Read())
                    {
                        TELREVEXUserProfilePersonalise sd1 = new TELREVEXUserProfilePersonalise();
                        if (!myReader2.IsDBNull(0))
                            sd1.Compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1))
                            sd1.Profile = myReader2.GetString(1);
                        if (!myReader2.IsDBNull(2))
                            sd1.ProfileName = myReader2.GetString(2);
                        
                       
                        slist.Add(sd1);
                    }

                    // The reader is closed here, and the connection is closed and disposed in the
                    // finally block, so the connection is released even when Read or a Get call
                    // throws.
                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (Exception e1)
            {

                // The exception is not rethrown; callers can tell a failure from an empty table
                // only by checking error or the debug log.
                error = e1.Message;
                TELREVEX.AjouteDebug("getTELREVEXUserProfilePersonaliseListCE error=" + error);
            }
            finally
            {
                // The finally block runs on success and failure alike; the State check avoids
                // closing a connection whose Open call failed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                // Elapsed milliseconds: for example, a start mark of 1000 and an end of 1042 log
                // 42ms.
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + ticks1.ToString() + "ms");
            }


            return slist;
        }

        /// <summary>
        /// Overwrites profile and profileName of the userProfiles row whose compteur matches
        /// sl.Compteur. If no row has that key, the UPDATE affects nothing and no error is raised.
        /// </summary>
        public void TELREVEXUserProfilePersonaliseUpdateProfileCE(TELREVEXUserProfilePersonalise sl)
        {
            SqlCeConnection myConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The ? markers are filled in the order the parameters are added, so @profile
                    // must be added before @profileName to match the SET list.
                    string sql = "UPDATE userProfiles SET userProfiles.[profile]=?,userProfiles.[profileName]=?";

                    // The key is an int formatted into the SQL text, so only the two text columns
                    // go through parameters.
                    sql = sql + " WHERE ((userProfiles.compteur)=" + sl.Compteur.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    // Null and empty values are both stored as an empty string, never as NULL,
                    // with a fixed parameter size of 255.
                    if (sl.Profile is null || sl.Profile == "")
                    {
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The parameter size is twice the length plus one: a 5-character profile
                        // gives ln 6 and a size of 12.
                        int ln = sl.Profile.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, ln * 2).Value = sl.Profile;

                    }

                    

                    if (sl.ProfileName is null || sl.ProfileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.ProfileName.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, ln * 2).Value = sl.ProfileName;

                    }

                   

                    myCommand.Connection = myConnection;

                    // The command is disposed only after ExecuteNonQuery succeeds; on an
                    // exception, cleanup is left to the connection dispose in finally.
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                   
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }

        /// <summary>
        /// Inserts a userProfiles row with the given profile and name and returns its new compteur,
        /// or 0 if any step fails.
        /// </summary>
        public int TELREVEXUserProfilePersonaliseAddProfileCE(string profile, string profileName)
        {
            int newCompteur = 0;
            SqlCeConnection myConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only profile and profileName are listed; compteur is left to the database to
                    // generate, and @@Identity reads it back below.
                    string sql = "INSERT INTO userProfiles([profile],[profileName]) VALUES (";

                    sql += "?,";

                    sql += "?);";


                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    // The same rule as in the update applies: a null or empty argument is bound as
                    // an empty string with size 255.
                    if (profile is null || profile == "")
                    {
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = profile.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, ln * 2).Value = profile;

                    }

                    if (profileName is null || profileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = profileName.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, ln * 2).Value = profileName;

                    }




                    myCommand.Connection = myConnection;

                    // The insert must run before @@Identity is queried, and on this same open
                    // connection, because @@Identity reports the last identity value generated on
                    // the current connection.
                    myCommand.ExecuteNonQuery();


                    // The same command object is reused with new text; its two parameters stay
                    // attached but this query has no placeholders.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // Convert.ToInt32 turns the scalar into the int key; if this line or the
                    // insert throws, newCompteur stays 0.
                    newCompteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + ticks1.ToString() + "ms");
            }


            // A return value of 0 means the insert or the identity read did not complete.
            return newCompteur;
        }

        /// <summary>
        /// Deletes the userProfiles row whose compteur equals id; an id that matches no row deletes
        /// nothing and raises no error.
        /// </summary>
        public void TELREVEXUserProfilePersonaliseDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
           
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "DELETE FROM userProfiles WHERE (((userProfiles.compteur)=" + id.ToString() + "));";
                    SqlCeCommand myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("TELREVEXUserProfilePersonaliseDelete: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }

        #endregion

        #region SLicense

        /// <summary>
        /// Returns every Serveurs row, ordered by Company, as SLicense objects, using the same
        /// read, error and timing pattern as the profile list.
        /// </summary>
        public List<SLicense> getSLicenseListCE()
        {
            List<SLicense> slist = new List<SLicense>();

            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The ordinals below assume the column order compteur, Company, key1, key2,
                    // URL, LastConnexion, Problem.
                    string sql = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
                    SqlCeCommand sqlCommand = new SqlCeCommand(sql);
                    sqlCommand.Connection = myConnection;
                    SqlCeDataReader myReader2 = sqlCommand.ExecuteReader();


                    while (myReader2.Read())
                    {
                        SLicense sd1 = new SLicense();
                        if (!myReader2.IsDBNull(0))
                            sd1.compteur = myReader2.GetInt32(0);
                        if (!myReader2.IsDBNull(1))
                            sd1.Company = myReader2.GetString(1);
                        if (!myReader2.IsDBNull(2))
                            sd1.key1 = myReader2.GetString(2);
                        if (!myReader2.IsDBNull(3))
                            sd1.key2 = myReader2.GetString(3);
                        if (!myReader2.IsDBNull(4))
                            sd1.URL = myReader2.GetString(4);
                        // LastConnexion is read as a string column; none of the write methods here
                        // set it.
                        if (!myReader2.IsDBNull(5))
                            sd1.LastConnexion = myReader2.GetString(5);
                        // Problem is the only integer column besides the key; a NULL leaves the
                        // SLicense default.
                        if (!myReader2.IsDBNull(6))
                            sd1.Problem = myReader2.GetInt32(6);

                      
                        slist.Add(sd1);
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("getSLicenseListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + ticks1.ToString() + "ms");
            }


            return slist;
        }

        /// <summary>
        /// Rewrites Company, key1, key2, URL and Problem of the Serveurs row whose compteur matches
        /// sl.compteur, leaving LastConnexion untouched.
        /// </summary>
        public void SLicenseUpdateProfileCE(SLicense sl)
        {
            SqlCeConnection myConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Problem is formatted into the SQL text as a quoted literal, while the four
                    // text columns go through ? parameters.
                    string sql = "UPDATE Serveurs SET Serveurs.[Company]=?,Serveurs.[key1]=?,Serveurs.[key2]=?,Serveurs.[URL]=?,Serveurs.[Problem]='"+sl.Problem.ToString()+"'";

                    sql = sql + " WHERE ((Serveurs.compteur)=" + sl.compteur.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    // The four Add calls must stay in the same order as the four ? markers:
                    // Company, key1, key2, URL.
                    if (sl.Company is null || sl.Company == "")
                    {
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.Company.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, ln * 2).Value = sl.Company;

                    }

                    if (sl.key1 is null || sl.key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.key1.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, ln * 2).Value = sl.key1;

                    }

                    // key2 follows the same null-or-empty rule: an empty string with size 255,
                    // otherwise size 2*(length+1).
                    if (sl.key2 is null || sl.key2 == "")
                    {
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.key2.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, ln * 2).Value = sl.key2;

                    }

                    if (sl.URL is null || sl.URL == "")
                    {
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.URL.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, ln * 2).Value = sl.URL;

                    }


                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();


                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("SLicenseUpdateProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }

        /// <summary>
        /// Inserts a Serveurs row with only company and key1 set and returns its new compteur, or 0
        /// on failure.
        /// </summary>
        public int SLicenseAddProfileCE(string company, string key1)
        {
            int newCompteur = 0;
            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // key2, URL, LastConnexion and Problem get no value from this statement; they
                    // can be filled later through SLicenseUpdateProfileCE.
                    string sql = "INSERT INTO Serveurs([Company],[key1]) VALUES (";

                    sql += "?,";

                    sql += "?);";


                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    if (company is null || company == "")
                    {
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = company.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, ln * 2).Value = company;

                    }

                    if (key1 is null || key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = key1.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, ln * 2).Value = key1;

                    }


                   

                    myCommand.Connection = myConnection;

                    // The insert runs first so that @@Identity on this connection reports the row
                    // just added.
                    myCommand.ExecuteNonQuery();


                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // If the insert failed, execution never reaches this line and the method
                    // returns 0.
                    newCompteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("SLicenseAddProfileCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + ticks1.ToString() + "ms");
            }


            return newCompteur;
        }

        /// <summary>
        /// Deletes the Serveurs row with compteur equal to id; no related rows are touched.
        /// </summary>
        public void SLicenseDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "DELETE FROM Serveurs WHERE (((Serveurs.compteur)=" + id.ToString() + "));";
                    SqlCeCommand myCommand = new SqlCeCommand(sql);
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("SLicenseDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("SLicenseDelete: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }
        #endregion
        #region scheduleLevels

        /// <summary>
        /// Returns the schedule levels of one company that the given user may see, ordered by
        /// compteur. If none remain after filtering, it inserts a level-0 row named Master Level
        /// and returns that row alone.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsListCE(int company_ID, TELREVEXUser user)
        {
            List<ScheduleLevels> slist = new List<ScheduleLevels>();

            SqlCeConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is an int formatted into the WHERE clause, so only rows of that
                    // company are read.
                    string sql = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleLevels.compteur;";
                    SqlCeCommand sqlCommand = new SqlCeCommand(sql);
                    sqlCommand.Connection = myConnection;
                    SqlCeDataReader myReader2 = sqlCommand.ExecuteReader();


                    while (myReader2.Read())
                    {
                        ScheduleLevels sd1 = new ScheduleLevels();
                        if (!myReader2.IsDBNull(0))
                            sd1.compteur = myReader2.GetInt32(0);
                        // The level column holds the compteur of the parent level, as
                        // ScheduleLevelsDelete1CE queries it; 0 marks a top-level row.
                        if (!myReader2.IsDBNull(1))
                            sd1.level = myReader2.GetInt32(1);
                        if (!myReader2.IsDBNull(2))
                            sd1.name = myReader2.GetString(2);
                        if (!myReader2.IsDBNull(3))
                            sd1.description = myReader2.GetString(3);
                        if (!myReader2.IsDBNull(4))
                            sd1.company_ID = myReader2.GetInt32(4);
                        if (!myReader2.IsDBNull(5))
                            sd1.paramSL = myReader2.GetString(5);
                        if (!myReader2.IsDBNull(6))
                            sd1.paramSL1 = myReader2.GetString(6);
                        // masterLevel ties a sub-level to a head level; the filter below compares
                        // it with user.headLevel.
                        if (!myReader2.IsDBNull(7))
                            sd1.masterLevel = myReader2.GetInt32(7);
                        // Top-level rows (level 0) are always kept. A sub-level is dropped only
                        // when user is non-null, user.headLevel is non-zero, and masterLevel
                        // differs from it. For example, with headLevel 5, a row with level 3 and
                        // masterLevel 7 is dropped, while one with masterLevel 5 is kept.
                        bool b = true;
                        if (sd1.level != 0 && user != null && user.headLevel != 0)
                        {
                            if (sd1.masterLevel != user.headLevel) b = false;
                        }
                        if (b)
                        {
                            slist.Add(sd1);
                        }
                    }

                    myReader2.Close();
                    myReader2.Dispose();

                    // The check runs after the user filter. Because level-0 rows always pass, it
                    // triggers when the company has no level-0 row and no sub-level passes for
                    // this user.
                    if (slist.Count == 0)
                    {
                        // The read connection is closed and replaced by a write connection held in
                        // the same variable, so the finally block disposes the new one.
                        myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // name is bound as a parameter, while level and company_ID are written
                            // as quoted literals.
                            sql = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                            sql += "?,";
                            // The default row gets level 0, so on a later call it passes the
                            // filter and no second default is created.
                            sql += "'0',";
                            sql = sql + "'" + company_ID.ToString() + "');";

                            SqlCeCommand myCommand = new SqlCeCommand(sql);

                            // The fixed name Master Level is bound with size 50, the same size
                            // used for names in rename and update.
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";

                            myCommand.Connection = myConnection;

                            myCommand.ExecuteNonQuery();

                            // @@Identity is read on the write connection right after the insert,
                            // giving the compteur of the new master level.
                            sql = "Select @@Identity";
                            myCommand.CommandText = sql;
                            // The returned object mirrors the inserted row; paramSL, paramSL1 and
                            // masterLevel are not set and keep their defaults.
                            ScheduleLevels sd1 = new ScheduleLevels();
                            sd1.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            sd1.level = 0;
                            sd1.name = "Master Level";
                            sd1.description = "";
                            sd1.company_ID = company_ID;
                            slist.Add(sd1);
                            myCommand.Dispose();
                        }


                    }
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("getScheduleLevelsListCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("getScheduleLevelsList: duration of SQL: " + ticks1.ToString() + "ms");
            }


            return slist;
        }

        /// <summary>
        /// Changes only the name of the ScheduleLevels row whose compteur equals id.
        /// </summary>
        public void ScheduleLevelsRenameCE(int id, string name)
        {
            SqlCeConnection myConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";

                    sql = sql + " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    // The SQL text is logged before execution, with ? in place of the new name,
                    // whether or not tracing is on.
                    TELREVEX.AjouteDebug("ScheduleLevelsRename:" + sql);
                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    // name is bound directly with size 50 and no null or empty handling, unlike
                    // the other text parameters in this file.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;



                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("ScheduleLevelsRenameCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }

        /// <summary>
        /// Rewrites name, description, paramSL, paramSL1 and masterLevel of the level with key
        /// sl.compteur; level and company_ID are not changed.
        /// </summary>
        public void ScheduleLevelsUpdateCE(ScheduleLevels sl)
        {
            SqlCeConnection myConnection = null;

            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // masterLevel goes into the SQL text as a quoted literal; the four text
                    // columns use ? placeholders in the order name, description, paramSL,
                    // paramSL1.
                    string sql = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?,ScheduleLevels.[description]=?,ScheduleLevels.[paramSL]=?,ScheduleLevels.[paramSL1]=?,ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "'";

                    sql = sql + " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    TELREVEX.AjouteDebug("ScheduleLevelsRename:" + sql);
                    SqlCeCommand myCommand = new SqlCeCommand(sql);

                    // name is bound before the others to fill the first ? marker.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = sl.name;
                    if (sl.description is null || sl.description == "")
                    {
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // A non-empty description is passed through valideLongueur with 255 before
                        // binding, and the result is also written back to sl.description, so the
                        // caller's object changes too.
                        sl.description = valideLongueur(sl.description, 255);
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = sl.description;
                    }

                    if (sl.paramSL is null || sl.paramSL == "")
                    {
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // paramSL and paramSL1 use the 2*(length+1) size rule: a 10-character
                        // value gives a size of 22.
                        int ln = sl.paramSL.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, ln * 2).Value = sl.paramSL;

                    }

                    if (sl.paramSL1 is null || sl.paramSL1 == "")
                    {
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int ln = sl.paramSL1.Length; ln = ln + 1;
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, ln * 2).Value = sl.paramSL1;

                    }





                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {

                error = e1.Message;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdateCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }
        /// <summary>
        /// Deletes level id together with its entire subtree over the caller's open connection:
        /// child levels first, then the schedules of this level, then the level row itself. It has
        /// no try/catch, so any exception propagates to the caller. The connection is passed by ref
        /// but never reassigned here.
        /// </summary>
        public void ScheduleLevelsDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            //Delete all levels belonging to a level
            string sql;
            SqlCeCommand myCommand;
            List<int> elmsList = new List<int>();
            // Child levels are the rows whose level column equals id.
            sql = "SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id.ToString() + ");";
            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            SqlCeDataReader myReader2 = myCommand.ExecuteReader();

            while (myReader2.Read())
            {
                int elm = 0;
                if (!myReader2.IsDBNull(0))
                    elm = myReader2.GetInt32(0);
                // A key of 0 or NULL is skipped, so level 0, which marks top-level rows, is never
                // recursed into from here.
                if (elm != 0) elmsList.Add(elm);
            }
            myReader2.Close();
            myReader2.Dispose();
            // All child keys are collected and the reader is closed before recursing, so no reader
            // is still open on the shared connection when the recursive calls issue their own
            // commands.
            for (int i = 0; i < elmsList.Count; i++)
            {
                ScheduleLevelsDelete1CE(ref myConnection, elmsList[i]);
            }

            // delete all schedules belonging to that level

            elmsList = new List<int>();
            // The schedules of this level are found by Schedules.SLevel, and each is removed
            // through detruitScheduleCE on the same connection.
            sql = "SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");";
            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;
            myReader2 = myCommand.ExecuteReader();
            while (myReader2.Read())
            {
                int elm = 0;
                if (!myReader2.IsDBNull(0))
                    elm = myReader2.GetInt32(0);
                if (elm != 0) elmsList.Add(elm);
            }
            myReader2.Close();
            myReader2.Dispose();
            for (int i = 0; i < elmsList.Count; i++)
            {
                // Each statement runs on its own, so if a later step throws, the children and
                // schedules already deleted stay deleted.
                detruitScheduleCE(ref myConnection, elmsList[i]);
            }
            // delete level

            sql = "DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id.ToString() + "));";
            // The level row is deleted last, after its subtree and schedules have been removed.
            myCommand = new SqlCeCommand(sql);
            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();

            myCommand.Dispose();



        }

        /// <summary>
        /// Opens one write connection and hands it to ScheduleLevelsDelete1CE. Any exception raised
        /// anywhere in the recursive cascade is caught here, stored in error and logged.
        /// </summary>
        public void ScheduleLevelsDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;


            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The same open connection is shared by every recursive call; it is closed and
                    // disposed only in the finally block below, after the whole cascade finishes
                    // or fails.
                    ScheduleLevelsDelete1CE(ref myConnection, id);

                }
            }
            catch (Exception e1)
            {

                // A failure stops the cascade at that point; rows removed before it remain
                // removed.
                error = e1.Message;
                TELREVEX.AjouteDebug("ScheduleLevelsDeleteCE error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int ticks1 = (Environment.TickCount & Int32.MaxValue) - ticks;
                TELREVEX.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + ticks1.ToString() + "ms");
            }


        }

        #endregion
    }


}
