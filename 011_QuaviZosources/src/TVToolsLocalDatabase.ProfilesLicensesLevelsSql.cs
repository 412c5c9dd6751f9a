/*
 * Adds, reads, updates and deletes rows in the userProfiles, Serveurs, ScheduleLevels and
 * Schedules tables on SQL Server. Each public method opens its own SqlConnection, using
 * myConnectionStringRead for the list queries and myConnectionString for writes. Any exception is
 * caught, its message is stored in the shared error field and passed to AjouteDebugSQL, and the
 * connection is closed and disposed in finally. Callers therefore see a fallback result (0 or a
 * possibly partial list) instead of an exception. Level deletion recurses through
 * ScheduleLevelsDelete1SQL over child levels on one shared open connection, handing each schedule
 * to detruitScheduleSQL. Level renames and updates can also write a logs row through logsInsertSQL
 * on that same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one userProfiles row holding the profile text and its name, then reads the
        /// identity generated by that insert on the same connection and returns it.
        /// </summary>
        public Int32 TVTUserProfilePersonaliseAddProfileSQL(string profile, string profileName)
        {
            SqlConnection myConnection = null;
            // Stays 0 when opening, inserting or reading the identity throws, so a return of 0
            // tells the caller that no id was obtained.
            Int32 res = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only the column list and parameter markers are fixed text here; both values
                    // are bound as parameters further down.
                    string txtQuery = @"INSERT INTO userProfiles([profile],[profileName]) VALUES (";
                    txtQuery += "@profile,";
                    txtQuery += "@profileName);";
                    SqlCommand myCommand = new SqlCommand(txtQuery);

                    // Null and empty input are both stored as an empty string, declared with size
                    // 255, so the column never receives NULL from this method.
                    if (profile == null || profile == "")
                    {
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The declared size is (length + 1) * 2 characters, which is always larger
                        // than the value. For example, "abc" has length 3, giving l = 4 and a size
                        // of 8, so nothing is cut when the value is sent.
                        int l;
                        l = profile.Length;
                        l++;
                        myCommand.Parameters.Add("@profile", SqlDbType.NVarChar, l * 2).Value = profile;
                    }

                    if (profileName == null || profileName == "")
                    {
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = profileName.Length;
                        l++;
                        myCommand.Parameters.Add("@profileName", SqlDbType.NVarChar, l * 2).Value = profileName;
                    }

                    // The command is built without a connection, so it must be attached here
                    // before either execute call.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();


                    // The same command and still-open connection are reused, so @@Identity reports
                    // the identity created in this session by the insert just above. Reading it
                    // after the connection closes would not return this row's id.
                    txtQuery = "Select @@Identity";
                    myCommand.CommandText = txtQuery;

                    // @@Identity comes back as a numeric value and is converted to Int32 for the
                    // return.
                    res = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // error is a shared field, overwritten by every failing method here, so it holds
                // only the most recent message.
                error = e.Message;
                AjouteDebugSQL("TVTUserProfilePersonaliseAddProfileCE error=" + error);
            }
            finally
            {
                // Runs on both success and failure. The state check covers the case where Open
                // itself threw and the connection never opened.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }


            return res;
        }
        /*****************************************/
        public void TVTUserProfilePersonaliseDeleteSQL(int id)
        {
            // Deletes the userProfiles row whose compteur equals id. An id that matches no row
            // deletes nothing and raises no error.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The int id is formatted straight into the statement text. Its ToString
                    // output is digits with an optional minus sign.
                    SqlCommand cmdDelete = new SqlCommand("DELETE FROM userProfiles WHERE (((userProfiles.compteur)=" + id.ToString() + "));");
                    cmdDelete.Connection = myConnection;
                    cmdDelete.ExecuteNonQuery();
                    cmdDelete.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTUserProfilePersonaliseDeleteCE error=" + error);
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
        }
        /*****************************************/
        public List<SLicense> getSLicenseListSQL()
        {
            // Returned whatever happens. If the reader throws partway through, the rows already
            // read stay in the list, so the caller may get a partial result with no exception.
            List<SLicense> MySL = new List<SLicense>();
            SqlConnection myConnection = null;
            try
            {
                // Uses the read connection string, unlike the insert, update and delete methods,
                // which use myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read below by ordinal 0 to 6, so the mapping depends on the
                    // physical column order of Serveurs: compteur, Company, key1, key2, URL,
                    // LastConnexion, Problem.
                    SqlCommand cmdSL = new SqlCommand("SELECT * FROM Serveurs ORDER BY Serveurs.Company;");
                    cmdSL.Connection = myConnection;
                    SqlDataReader dataReader = cmdSL.ExecuteReader();
                    while (dataReader.Read())
                    {
                        SLicense sl = new SLicense();

                        // Each column is checked for NULL first. A NULL column leaves the matching
                        // SLicense field at whatever value a new SLicense has.
                        if (dataReader.IsDBNull(0) == false)
                            sl.compteur = dataReader.GetInt32(0);
                        if (dataReader.IsDBNull(1) == false)
                            sl.Company = dataReader.GetString(1);
                        if (dataReader.IsDBNull(2) == false)
                            sl.key1 = dataReader.GetString(2);
                        if (dataReader.IsDBNull(3) == false)
                            sl.key2 = dataReader.GetString(3);
                        if (dataReader.IsDBNull(4) == false)
                            sl.URL = dataReader.GetString(4);
                        if (dataReader.IsDBNull(5) == false)
                            sl.LastConnexion = dataReader.GetString(5);
                        if (dataReader.IsDBNull(6) == false)
                            sl.Problem = dataReader.GetInt32(6);

                        MySL.Add(sl);
                    }
                    // The reader is closed here. The connection itself is closed in finally.
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getSLicenseListCE error=" + error);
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
            return MySL;
        }
        /*****************************************/
        public void SLicenseUpdateProfileSQL(SLicense sl)
        {
            // Rewrites Company, key1, key2, URL and Problem of the Serveurs row with the same
            // compteur as sl. LastConnexion is not written by this method.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Problem and compteur are ints formatted into the text, while the four string
                    // fields go through parameters. Problem is quoted as a string literal and left
                    // for SQL Server to convert to the column type.
                    string txtQuery = @"UPDATE Serveurs SET Serveurs.[Company]=@Company,"
                        + "Serveurs.[key1]=@key1,Serveurs.[key2]=@key2,Serveurs.[URL]=@URL,Serveurs.[Problem]='" + sl.Problem.ToString() + "'"
                        + " WHERE ((Serveurs.compteur)=" + sl.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(txtQuery);

                    // As in the insert methods, null or empty becomes an empty string with size
                    // 255. Otherwise the size is (length + 1) * 2, for example 10 characters
                    // giving 22.
                    if (sl.Company == null || sl.Company == "")
                    {
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = sl.Company.Length;
                        l++;
                        myCommand.Parameters.Add("@Company", SqlDbType.NVarChar, l * 2).Value = sl.Company;
                    }

                    if (sl.key1 == null || sl.key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = sl.key1.Length;
                        l++;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, l * 2).Value = sl.key1;
                    }

                    if (sl.key2 == null || sl.key2 == "")
                    {
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = sl.key2.Length;
                        l++;
                        myCommand.Parameters.Add("@key2", SqlDbType.NVarChar, l * 2).Value = sl.key2;
                    }

                    if (sl.URL == null || sl.URL == "")
                    {
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = sl.URL.Length;
                        l++;
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, l * 2).Value = sl.URL;
                    }

                    myCommand.Connection = myConnection;
                    // If sl.compteur matches no row, nothing is updated and no error is raised.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseUpdateProfileCE error=" + error);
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
        }
        /*****************************************/
        public Int32 SLicenseAddProfileSQL(string company, string key1)
        {
            // Inserts a Serveurs row with only Company and key1 set, leaving every other column to
            // the table's defaults, and returns the new identity or 0 on failure.
            SqlConnection myConnection = null;
            Int32 res = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string txtQuery = @"INSERT INTO Serveurs([Company],[key1]) VALUES (";
                    txtQuery += "@company,";
                    txtQuery += "@key1);";
                    SqlCommand myCommand = new SqlCommand(txtQuery);

                    if (company == null || company == "")
                    {
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = company.Length;
                        l++;
                        myCommand.Parameters.Add("@company", SqlDbType.NVarChar, l * 2).Value = company;
                    }

                    if (key1 == null || key1 == "")
                    {
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l;
                        l = key1.Length;
                        l++;
                        myCommand.Parameters.Add("@key1", SqlDbType.NVarChar, l * 2).Value = key1;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();


                    // Must run on the same open connection right after the insert so that
                    // @@Identity refers to the row just added.
                    txtQuery = "Select @@Identity";
                    myCommand.CommandText = txtQuery;

                    res = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseAddProfileCE error=" + error);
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


            return res;
        }
        /*****************************************/
        public void SLicenseDeleteSQL(int id)
        {
            // Deletes one Serveurs row by compteur. It writes nothing to the logs table.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand cmdDelete = new SqlCommand("DELETE FROM Serveurs WHERE (((Serveurs.compteur)=" + id.ToString() + "));");
                    cmdDelete.Connection = myConnection;
                    cmdDelete.ExecuteNonQuery();
                    cmdDelete.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("SLicenseDeleteCE error=" + error);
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
        }
        /*****************************************/
        public List<ScheduleLevels> getScheduleLevelsListSQL(int company_ID, TVTUser user, int id = 0, int mode = 0, string textToSearch = "")
        {
            // Returns ScheduleLevels rows of one company, selected by id and mode and then
            // filtered by the user's headLevel. When the full-list query finds nothing to return,
            // it also inserts a default "Master Level" row.
            List<ScheduleLevels> MySL = new List<ScheduleLevels>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;

                    // id = 0 returns every level of the company ordered by compteur, and mode is
                    // ignored. With id = 12 and mode = 1 it returns rows whose level column is 12.
                    // With id = 12 and any other mode it returns the single row whose compteur is
                    // 12. Every branch also requires company_ID to match.
                    if (id == 0)
                        sql = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleLevels.compteur;";
                    else
                    {
                        if (mode == 1)
                            // recuperation des levels avec level id
                            sql = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleLevels.level)=" + id.ToString() + "));";
                        else
                            // recuperation d'un seul level
                            sql = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ") AND ((ScheduleLevels.compteur)=" + id.ToString() + "));";
                    }
                    // company_ID and id are ints formatted into the text, so no parameters are
                    // attached.
                    SqlCommand cmdSL = new SqlCommand(sql);

                    cmdSL.Connection = myConnection;
                    SqlDataReader dataReader = cmdSL.ExecuteReader();
                    while (dataReader.Read())
                    {
                        ScheduleLevels sl = new ScheduleLevels();

                        // Reads by ordinal 0 to 8: compteur, level, name, description, company_ID,
                        // paramSL, paramSL1, masterLevel, FlagsWA. NULL columns keep the default
                        // value of a new ScheduleLevels.
                        if (dataReader.IsDBNull(0) == false)
                            sl.compteur = dataReader.GetInt32(0);
                        if (dataReader.IsDBNull(1) == false)
                            sl.level = dataReader.GetInt32(1);
                        if (dataReader.IsDBNull(2) == false)
                            sl.name = dataReader.GetString(2);
                        if (dataReader.IsDBNull(3) == false)
                            sl.description = dataReader.GetString(3);
                        if (dataReader.IsDBNull(4) == false)
                            sl.company_ID = dataReader.GetInt32(4);
                        if (dataReader.IsDBNull(5) == false)
                            sl.paramSL = dataReader.GetString(5);
                        if (dataReader.IsDBNull(6) == false)
                            sl.paramSL1 = dataReader.GetString(6);
                        if (dataReader.IsDBNull(7) == false)
                            sl.masterLevel = dataReader.GetInt32(7);
                        if (dataReader.IsDBNull(8) == false)
                            sl.FlagsWA = dataReader.GetInt32(8);

                        // A row is dropped only when its level is non-zero, user is not null,
                        // user.headLevel is non-zero and masterLevel differs from headLevel. For
                        // example, with headLevel 5, a row with level 3 and masterLevel 7 is
                        // dropped, a row with level 0 is kept, and with a null user every row is
                        // kept.
                        bool OK = true;
                        if (sl.level != 0 && user != null && user.headLevel != 0 && sl.masterLevel != user.headLevel)
                            OK = false;
                        if (OK)
                            MySL.Add(sl);
                    }
                    dataReader.Close();
                    dataReader.Dispose();

                    // si aucun REsults, on met un master level par defaut
                    if (MySL.Count == 0 && id == 0 && mode == 0)
                    {
                        // Reached only for the full-list query (id 0, mode 0) with nothing kept.
                        // Because this test follows the headLevel filter, a company whose rows
                        // were all filtered out also gets a new row. The read connection is closed
                        // and replaced by a write connection held in the same variable, so finally
                        // disposes the new one.
                        if (myConnection.State == System.Data.ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        // ajoute un master level
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The new row gets name "Master Level" as a parameter, level 0 and the
                            // caller's company_ID. Other columns are left to the table defaults.
                            string txtQuery = @"INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                            txtQuery += "@name,";
                            txtQuery += "'0',";
                            txtQuery += "'" + company_ID.ToString() + "');";
                            SqlCommand myCommand = new SqlCommand(txtQuery);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            // Reuses the same open connection so @@Identity gives the compteur of
                            // the row just inserted.
                            txtQuery = "Select @@Identity";
                            myCommand.CommandText = txtQuery;

                            // The returned item is built from the inserted values rather than read
                            // back. paramSL, paramSL1, masterLevel and FlagsWA keep the defaults
                            // of a new ScheduleLevels.
                            ScheduleLevels sl = new ScheduleLevels();
                            sl.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            sl.level = 0;
                            sl.name = "Master Level";
                            sl.description = "";
                            sl.company_ID = company_ID;
                            MySL.Add(sl);

                            myCommand.Dispose();

                        }
                    }
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getScheduleLevelsListCE error=" + error);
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
            return MySL;
        }

        /*****************************************/
        public void ScheduleLevelsRenameSQL(int id, string name)
        {
            // Sets only the name of the ScheduleLevels row whose compteur equals id. It writes
            // nothing to the logs table.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string txtQuery = @"UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name" 
                        + " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(txtQuery);
                    // The parameter is declared with size 50, so SqlClient sends at most 50
                    // characters of name. The other overload below declares 255.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsRenameCE error=" + error);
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
        }
        /*****************************************/
        public void ScheduleLevelsRenameSQL(int company_ID, TVTUser user, int id, string name)
        {
            // Renames the level like the overload above, then records a log entry. user is read
            // after the update has run, so it must be non-null for the log step. company_ID is not
            // read in this method.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
					string txtQuery = @"UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name" 
						+ " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(txtQuery);
                    // Declared with size 255, unlike the two-argument overload, which uses 50.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = name;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // A Compteur of 0 skips logging. Otherwise a logs row of type 7 with text
                    // "rename " plus the new name is written through logsInsertSQL on the
                    // still-open connection, before finally closes it.
                    if (user.Compteur != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = id;
                        l.idUser = user.Compteur;
                        l.type = 7;
                        l.Param1 = "rename " + name;
                        logsInsertSQL(myConnection,l);
                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsRenameSQL error=" + error);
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
        }
        /*****************************************/
        public void ScheduleLevelsUpdateSQL(ScheduleLevels sl,int idUser)
        {
            // Rewrites name, description, paramSL, paramSL1, masterLevel and FlagsWA of the row
            // with sl.compteur. level and company_ID are left unchanged.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // masterLevel, FlagsWA and compteur are ints formatted into the text, and the
                    // four string fields are parameters.
                    string txtQuery = @"UPDATE ScheduleLevels SET ScheduleLevels.[name]=@name,ScheduleLevels.[description]=@description,"
                        + "ScheduleLevels.[paramSL]=@paramSL,ScheduleLevels.[paramSL1]=@paramSL1"
                        + ",ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "',ScheduleLevels.[FlagsWA] = '" + sl.FlagsWA.ToString() + "'"
						+ " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(txtQuery);
                    // Declared with size 50, so at most 50 characters of sl.name are sent.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = sl.name;
                    if (sl.description == null || sl.description == "")
                    {
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The result of valideLongueur(…, 255) is also stored back into
                        // sl.description, so the caller's object is changed as a side effect.
                        sl.description = valideLongueur(sl.description, 255);
                        myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = sl.description;
                    }
                    if (sl.paramSL == null || sl.paramSL == "")
                    {
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // Sized as (length + 1) * 2. For example, a 100-character paramSL gives a
                        // size of 202.
                        int l = sl.paramSL.Length;
                        l++;
                        myCommand.Parameters.Add("@paramSL", SqlDbType.NVarChar, l * 2).Value = sl.paramSL;
                    }
                    if (sl.paramSL1 == null || sl.paramSL1 == "")
                    {
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = sl.paramSL1.Length;
                        l++;
                        myCommand.Parameters.Add("@paramSL1", SqlDbType.NVarChar, l * 2).Value = sl.paramSL1;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // idUser 0 means no log. Otherwise a type 7 entry with "update " plus the name
                    // is written on the same open connection.
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        l.Param1 = "update " + sl.name;
                        logsInsertSQL(myConnection,l);
                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateCE error=" + error);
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
        }
        /*****************************************/
        public void ScheduleLevelsUpdateLevelSQL(ScheduleLevels sl, int idUser)
        {
            // Moves a level in the tree by writing only its level and masterLevel columns. sl.name
            // is used only in the log text.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // All three values are ints formatted into the text, so the command has no
                    // parameters.
                    string txtQuery = @"UPDATE ScheduleLevels SET ScheduleLevels.[level]= '" + sl.level.ToString() + "'"
                        + ",ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "'"
						+ " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(txtQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // As in the other updates, a non-zero idUser adds a type 7 logs row, here with
                    // "updateLevel " plus the name, before the connection closes.
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sl.compteur;
                        l.idUser = idUser;
                        l.type = 7;
                        l.Param1 = "updateLevel " + sl.name;
                        logsInsertSQL(myConnection,l);
                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsUpdateLevelSQL error=" + error);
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
        }
        /********************/
        public void ScheduleLevelsDelete1SQL(ref SqlConnection myConnection, int id)
        {
            // look for level enfants
            List<int> MyL = new List<int>();
            // Expects an open connection from the caller and has no try/catch, so any exception
            // reaches the caller. Levels whose level column equals id are treated as children of
            // id, and column 0 of each row is taken as the child's compteur.
            SqlCommand cmdV = new SqlCommand("SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id.ToString() + ");");
            cmdV.Connection = myConnection;
            SqlDataReader dataReader = cmdV.ExecuteReader();
            while (dataReader.Read())
            {
                int levelId = 0;
                if (dataReader.IsDBNull(0) == false)
                    levelId = dataReader.GetInt32(0);
                // A NULL or zero id in column 0 is skipped and never recursed into.
                if (levelId != 0)
                {
                    MyL.Add(levelId);
                }
            }
            // Ids are collected first and the reader is closed before recursing. The same
            // connection cannot run another command while a reader is open on it unless
            // MultipleActiveResultSets is enabled.
            dataReader.Close();
            dataReader.Dispose();

            // delete level id
            for (int i = 0; i < MyL.Count; i++)
            {
                // Children are removed before this level, depth first. For example, with 9 under 4
                // under 1, deleting 1 finishes 9 first, then 4, then 1.
                ScheduleLevelsDelete1SQL(ref myConnection,MyL[i]);
            }

            // delete schedules in this level
            MyL = new List<int>();
            // Same pattern for schedules: ids from column 0 of rows whose SLevel is this level are
            // collected, and the reader is closed before any deletion.
            cmdV = new SqlCommand("SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");");
            cmdV.Connection = myConnection;
            dataReader = cmdV.ExecuteReader();
            while (dataReader.Read())
            {
                int scheduleId = 0;
                if (dataReader.IsDBNull(0) == false)
                    scheduleId = dataReader.GetInt32(0);
                if (scheduleId != 0)
                {
                    MyL.Add(scheduleId);
                }
            }
            dataReader.Close();
            dataReader.Dispose();

            for (int i = 0; i < MyL.Count; i++)
            {
                // Each schedule is handed to detruitScheduleSQL on the shared connection, with 0
                // for both trailing arguments.
                detruitScheduleSQL(ref myConnection, MyL[i], 0, 0);
            }

            // The level row itself is deleted last, after its child levels and its schedules.
            SqlCommand cmdDelete = new SqlCommand("DELETE FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id.ToString() + "));");
            cmdDelete.Connection = myConnection;
            cmdDelete.ExecuteNonQuery();
            cmdDelete.Dispose();
                    
        }

        /*****************************************/
        public void ScheduleLevelsDeleteSQL(int id)
        {
            // Entry point for deleting a level and everything under it. It opens a write
            // connection and passes it by ref to the recursive helper.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // No transaction wraps the recursion, so if a step throws, the deletions
                    // already done stay in place. The exception is then caught and logged below.
                    ScheduleLevelsDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ScheduleLevelsDeleteCE error=" + error);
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
        }
        /*****************************************/
        public void deleteAllSchedulesForLevelSQL(int id,int except)
        {
            // Deletes every schedule whose SLevel is id but keeps the level row and its child
            // levels. except is forwarded unchanged as the last argument of detruitScheduleSQL.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // delete schedules in this level
                    List<int> MyL = new List<int>();
                    // Only schedules directly in level id are selected. Schedules in child levels
                    // are not touched.
                    SqlCommand cmdV = new SqlCommand("SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");");
                    cmdV.Connection = myConnection;
                    SqlDataReader dataReader = cmdV.ExecuteReader();
                    while (dataReader.Read())
                    {
                        int scheduleId = 0;
                        if (dataReader.IsDBNull(0) == false)
                            scheduleId = dataReader.GetInt32(0);
                        if (scheduleId != 0)
                        {
                            MyL.Add(scheduleId);
                        }
                    }
                    // The reader is closed before the deletion loop, because each
                    // detruitScheduleSQL call runs its own commands on this same connection.
                    dataReader.Close();
                    dataReader.Dispose();

                    for (int i = 0; i < MyL.Count; i++)
                    {
                        // The second argument is fixed at 0, as in ScheduleLevelsDelete1SQL, while
                        // except replaces the 0 that method passes last.
                        detruitScheduleSQL(ref myConnection, MyL[i],0,except);
                    }

                }
            }
            catch (Exception e)
            {
                // A failure partway leaves the schedules already deleted removed. Only the message
                // is kept, in error and via AjouteDebugSQL.
                error = e.Message;
                AjouteDebugSQL("deleteAllSchedulesForLevelSQL error=" + error);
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
        }
    }
}
