/*
 * Reads and writes schedule levels, schedule groups, Serveurs rows and userProfiles rows for
 * TVToolsLocalDatabase through an OleDb connection. Each public method except
 * ScheduleLevelsDelete1 first switches on TVT.typeDB: 1 hands the call to the same-named method
 * suffixed CE, 2 to the one suffixed SQL, and any other value runs the OleDb code here. Each OleDb
 * path opens its own connection from myConnectionString, runs its commands, puts any exception
 * message in the shared error field and closes the connection in finally. When TVT.traceDuration
 * is set, elapsed milliseconds go to TVT.AjouteDebug. Schedule levels form a tree through their
 * level column: ScheduleLevelsAddSubLevel stores the parent's compteur there, and
 * ScheduleLevelsDelete walks it to remove children before parents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Text;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes the userProfiles row whose compteur equals id. On the OleDb path a failure is
        /// not thrown; its message lands in error and the method returns normally, so a caller has
        /// to inspect error to notice it.
        /// </summary>
        public void TVTUserProfilePersonaliseDelete(int id)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            // Masking with Int32.MaxValue clears the sign bit, so the start tick stays
            // non-negative once TickCount has gone negative; e.g. a raw count of -5 becomes
            // 2147483643.
            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            // Values 1 and 2 return at once, so the duration trace at the end of the method only
            // times the OleDb path below.
            switch (TVT.typeDB)
            {
                case 1:
                    TVTUserProfilePersonaliseDeleteCE(id);
                    return;

                case 2:
                    TVTUserProfilePersonaliseDeleteSQL(id);
                    return;

                default:
                    try
                    {
                        // A new connection is built on every call; the only state shared between
                        // these methods is myConnectionString and the error field.
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // id is an int, so the text holds only its digits; e.g. id 12 yields a
                            // WHERE clause ending in compteur)=12)). Deleting an id that does not
                            // exist removes nothing and raises no error.
                            SQLText = "DELETE * FROM userProfiles WHERE (((userProfiles.compteur)=" + id.ToString() + "));";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            mySqlCommand.Connection = myConnection;
                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // Only the message is kept and the exception is not rethrown, so the
                        // caller sees a normal return.
                        error = exp.Message;
                    }
                    finally
                    {
                        // Open can throw before the connection reaches the Open state, so Close is
                        // only called when it is open, while Dispose runs in both cases.
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open)
                            {
                                myConnection.Close();
                            }
                            myConnection.Dispose();
                        }
                    }
                    break;
            }
            if (TVT.traceDuration)
            {
                // Elapsed time is the masked end tick minus the masked start tick; e.g. a start of
                // 1000 and an end of 1250 give 250 ms.
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("TVTUserProfilePersonaliseDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }


        /// <summary>
        /// Returns every Serveurs row sorted by Company, one SLicense per row. Columns are read by
        /// position 0 to 6, so the table must keep the order compteur, Company, key1, key2, URL,
        /// LastConnexion, Problem. If the OleDb path throws, the rows read so far are still
        /// returned, and the message goes to error and TVT.AjouteDebug.
        /// </summary>
        public List<SLicense> getSLicenseList()
        {
            List<SLicense> profileList = new List<SLicense>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return getSLicenseListCE();

                case 2:
                    return getSLicenseListSQL();

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // SELECT * is what makes the positional reads below depend on the
                            // physical column order of Serveurs.
                            SQLText = "SELECT * FROM Serveurs ORDER BY Serveurs.Company;";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);

                            mySqlCommand.Connection = myConnection;

                            System.Data.OleDb.OleDbDataReader dataReader = mySqlCommand.ExecuteReader();

                            // One SLicense is created per row and added even when every column is
                            // NULL.
                            while (dataReader.Read())
                            {
                                SLicense sl = new SLicense();
                                // Each column is guarded by IsDBNull because GetInt32 and
                                // GetString throw on a NULL value; a NULL leaves the matching
                                // SLicense field at its default.
                                if (!dataReader.IsDBNull(0)) { sl.compteur = dataReader.GetInt32(0); }
                                if (!dataReader.IsDBNull(1)) { sl.Company = dataReader.GetString(1); }
                                if (!dataReader.IsDBNull(2)) { sl.key1 = dataReader.GetString(2); }
                                if (!dataReader.IsDBNull(3)) { sl.key2 = dataReader.GetString(3); }
                                if (!dataReader.IsDBNull(4)) { sl.URL = dataReader.GetString(4); }
                                if (!dataReader.IsDBNull(5)) { sl.LastConnexion = dataReader.GetString(5); }
                                if (!dataReader.IsDBNull(6)) { sl.Problem = dataReader.GetInt32(6); }
                                profileList.Add(sl);
                            }

                            // The reader is closed before finally closes the connection.
                            dataReader.Close();
                            dataReader.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // Unlike the delete and update methods, the list readers also pass the
                        // message to TVT.AjouteDebug.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + t1.ToString() + "ms");
            }
            return profileList;
        }

        /// <summary>
        /// Writes Company, key1, key2, URL and Problem from sl into the Serveurs row whose compteur
        /// equals sl.compteur. LastConnexion is never written by this update. When no row matches,
        /// the UPDATE changes nothing and no error is set.
        /// </summary>
        public void SLicenseUpdateProfile(SLicense sl)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    SLicenseUpdateProfileCE(sl);
                    return;

                case 2:
                    SLicenseUpdateProfileSQL(sl);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // The OleDb provider binds ? markers by position and ignores parameter
                            // names, so the four Add calls below must stay in the order Company,
                            // key1, key2, URL. Problem is not a marker; it goes into the text as a
                            // quoted literal, e.g. Problem 3 gives [Problem]='3'.
                            SQLText = "UPDATE Serveurs SET Serveurs.[Company]=?,Serveurs.[key1]=?,Serveurs.[key2]=?,"+
                                "Serveurs.[URL]=?,Serveurs.[Problem]" +
                                "='"+ sl.Problem.ToString() +"'";

                            // The row is picked by compteur alone, so sl.compteur must hold the id
                            // returned by SLicenseAddProfile or read by getSLicenseList.
                            SQLText += " WHERE ((Serveurs.compteur)=" + sl.compteur.ToString() + ");";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            // A null or empty Company is bound as an empty string with size 255,
                            // so the column receives "" and not DBNull.
                            if (sl.Company == null || sl.Company == "")
                                mySqlCommand.Parameters.Add("@Company", OleDbType.Char, 255).Value = "";
                            else
                            {
                                // The declared size is twice the length plus one; e.g. Company
                                // "ACME" (4 chars) gives l = 5 and a size of 10.
                                int l = sl.Company.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@Company", OleDbType.Char, l * 2).Value = sl.Company;
                            }
                            if (sl.key1 == null || sl.key1 == "")
                                mySqlCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int l = sl.key1.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@key1", OleDbType.Char, l * 2).Value = sl.key1;
                            }
                            // key2 and URL follow the same rule as Company and key1: empty string
                            // for null or empty, otherwise size (length + 1) * 2.
                            if (sl.key2 == null || sl.key2 == "")
                                mySqlCommand.Parameters.Add("@key2", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int l = sl.key2.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@key2", OleDbType.Char, l * 2).Value = sl.key2;
                            }
                            if (sl.URL == null || sl.URL == "")
                                mySqlCommand.Parameters.Add("@URL", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int l = sl.URL.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@URL", OleDbType.Char, l * 2).Value = sl.URL;
                            }

                            // The connection is attached only after every parameter is added;
                            // nothing runs until ExecuteNonQuery.
                            mySqlCommand.Connection = myConnection;
                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a Serveurs row with only Company and key1 set and returns its new compteur. Null
        /// or empty arguments are stored as empty strings. The method returns 0 if anything in the
        /// OleDb path throws, including when the insert succeeded but the identity lookup failed.
        /// </summary>
        public int SLicenseAddProfile(String company, String key1)
        {
            int id = 0;
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return SLicenseAddProfileCE(company, key1);

                case 2:
                    return SLicenseAddProfileSQL(company, key1);

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // The two ? markers are filled by the two Add calls that follow, in
                            // the same order: company first, then key1.
                            SQLText = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                            SQLText += "?,";    // Company
                            SQLText += "?);";   // key1
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            if (company == null || company == "")
                                mySqlCommand.Parameters.Add("@company", OleDbType.Char, 255).Value = "";
                            else
                            {
                                // Example: key1 "AB12CD" (6 chars) gives l = 7 and a declared size
                                // of 14.
                                int l = company.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@company", OleDbType.Char, l * 2).Value = company;
                            }
                            if (key1 == null || key1 == "")
                                mySqlCommand.Parameters.Add("@key1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int l = key1.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@key1", OleDbType.Char, l * 2).Value = key1;
                            }

                            mySqlCommand.Connection = myConnection;
                            // The insert has to finish on this connection before @@Identity is
                            // read below, because that value is tied to the connection that made
                            // the insert.
                            mySqlCommand.ExecuteNonQuery();

                            // The same command object is reused with new text and keeps its
                            // connection. @@Identity returns the autonumber last generated on this
                            // connection, which is the compteur of the row just inserted.
                            SQLText = "Select @@Identity";
                            mySqlCommand.CommandText = SQLText;
                            // The unboxing cast throws unless the scalar is a boxed Int32; the
                            // catch then leaves id at 0.
                            id = (int)mySqlCommand.ExecuteScalar();

                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + t1.ToString() + "ms");
            }

            return id;
        }

        /// <summary>
        /// Deletes the Serveurs row whose compteur equals id. An unknown id deletes nothing and
        /// sets no error.
        /// </summary>
        public void SLicenseDelete(int id)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    SLicenseDeleteCE(id);
                    return;

                case 2:
                    SLicenseDeleteSQL(id);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Only the Serveurs row is removed; no other table is touched here.
                            SQLText = "DELETE * FROM Serveurs WHERE (((Serveurs.compteur)=" + id.ToString() + "));";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            mySqlCommand.Connection = myConnection;
                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("SLicenseDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the ScheduleLevels rows of company_ID ordered by compteur. When the company has
        /// none, it inserts a root row named Master Level with level 0 and returns that row alone.
        /// user is only passed on to the CE and SQL variants, and the SQL variant also receives two
        /// zeros.
        /// </summary>
        public List<ScheduleLevels> getScheduleLevelsList(int company_ID, TVTUser user)
        {
            
            List<ScheduleLevels> schLevelsList = new List<ScheduleLevels>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;
            
            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return getScheduleLevelsListCE(company_ID,user);

                case 2:
                    return getScheduleLevelsListSQL(company_ID, user,0,0);

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Filtering on company_ID keeps each company's tree separate; the
                            // ORDER BY gives callers a stable order by id.
                            SQLText = "SELECT * FROM ScheduleLevels WHERE (((ScheduleLevels.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleLevels.compteur;";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);

                            mySqlCommand.Connection = myConnection;
                            
                            System.Data.OleDb.OleDbDataReader dataReader = mySqlCommand.ExecuteReader();

                            // Columns 0 to 7 map by position to compteur, level, name,
                            // description, company_ID, paramSL, paramSL1 and masterLevel; a NULL
                            // column leaves the field at its default.
                            while (dataReader.Read())
                            {
                                ScheduleLevels sl = new ScheduleLevels();
                                if (!dataReader.IsDBNull(0)) { sl.compteur = dataReader.GetInt32(0); } 
                                if (!dataReader.IsDBNull(1)) { sl.level = dataReader.GetInt32(1); }
                                if (!dataReader.IsDBNull(2)) { sl.name = dataReader.GetString(2); } 
                                if (!dataReader.IsDBNull(3)) { sl.description = dataReader.GetString(3); }
                                if (!dataReader.IsDBNull(4)) { sl.company_ID = dataReader.GetInt32(4); }
                                if (!dataReader.IsDBNull(5)) { sl.paramSL = dataReader.GetString(5); }
                                if (!dataReader.IsDBNull(6)) { sl.paramSL1 = dataReader.GetString(6); }
                                if (!dataReader.IsDBNull(7)) { sl.masterLevel = dataReader.GetInt32(7); }
                                schLevelsList.Add(sl);
                            }
                            dataReader.Close();
                            dataReader.Dispose();

                            // An empty result creates the root. Level 0 marks it as having no
                            // parent, since sub-levels store their parent's compteur in level (see
                            // ScheduleLevelsAddSubLevel and ScheduleLevelsDelete1).
                            if (schLevelsList.Count == 0)
                            {
                                // Only name is a ? marker; level and company_ID are literals, e.g.
                                // company_ID 7 gives VALUES (?,'0','7');
                                SQLText = "INSERT INTO ScheduleLevels([name],[level],[company_ID]) VALUES (";
                                SQLText += "?,";         // Name
                                SQLText += "'0',";       // level
                                SQLText += "'" + company_ID.ToString() + "');"; // company_ID
                                mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                                // The name is bound with size 50, the same size the rename and
                                // update methods use for name.
                                mySqlCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level";
                                mySqlCommand.Connection = myConnection;
                                mySqlCommand.ExecuteNonQuery();

                                // @@Identity gives the compteur of the root that was just inserted
                                // on this connection. sl0 is then filled to match what was
                                // written, with description set to "" and paramSL, paramSL1 and
                                // masterLevel left at their defaults.
                                SQLText = "Select @@Identity";
                                mySqlCommand.CommandText = SQLText;
                                ScheduleLevels sl0 = new ScheduleLevels();
                                sl0.compteur = (int)mySqlCommand.ExecuteScalar();
                                sl0.level = 0;
                                sl0.name = "Master Level";
                                sl0.description = "";
                                sl0.company_ID = company_ID;
                                schLevelsList.Add(sl0);

                                mySqlCommand.Dispose();
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // If the select or the root insert throws, the method returns whatever the
                        // list holds at that point, which can be empty.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("getScheduleLevelsList: duration of SQL: " + t1.ToString() + "ms");
            }
            return schLevelsList;
        }

        /// <summary>
        /// Sets only the name of the level whose compteur equals id. On the OleDb path the SQL text
        /// is written to TVT.AjouteDebug on every call, whether or not traceDuration is set.
        /// </summary>
        public void ScheduleLevelsRename(int id, String name)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    ScheduleLevelsRenameCE(id, name);
                    return;

                case 2:
                    ScheduleLevelsRenameSQL(id, name);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // The single ? marker takes the name; the id is written into the WHERE
                            // clause as text.
                            SQLText = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?";
                            SQLText += " WHERE ((ScheduleLevels.compteur)=" + id.ToString() + ");";
                            TVT.AjouteDebug("ScheduleLevelsRename:" + SQLText);

                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            mySqlCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            mySqlCommand.Connection = myConnection;

                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsRename: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Overwrites name, description, paramSL, paramSL1 and masterLevel of the level whose
        /// compteur equals sl.compteur. level and company_ID are not written, so this cannot move a
        /// level under another parent. idUser reaches only the SQL variant; the CE variant gets sl
        /// alone.
        /// </summary>
        public void ScheduleLevelsUpdate(ScheduleLevels sl, int idUser)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    ScheduleLevelsUpdateCE(sl);
                    return;

                case 2:
                    ScheduleLevelsUpdateSQL(sl, idUser);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Four ? markers take name, description, paramSL and paramSL1 in that
                            // order, so the Add calls below must keep that order. masterLevel goes
                            // into the text as a quoted literal, e.g. masterLevel 3 gives
                            // [masterLevel] = '3'.
                            SQLText = "UPDATE ScheduleLevels SET ScheduleLevels.[name]=?,ScheduleLevels.[description]=?,ScheduleLevels.[paramSL]=?,ScheduleLevels.[paramSL1]=?,ScheduleLevels.[masterLevel] = '" + sl.masterLevel.ToString() + "'";
                            SQLText += " WHERE ((ScheduleLevels.compteur)=" + sl.compteur.ToString() + ");";
                            TVT.AjouteDebug("ScheduleLevelsRename:" + SQLText);
                            
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                           
                            // name is bound as given with size 50 and, unlike the other fields,
                            // has no empty-string substitution.
                            mySqlCommand.Parameters.Add("@name", OleDbType.Char,50).Value = sl.name;
                            if (sl.description == null || sl.description == "")
                                mySqlCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = "";
                            else
                            {
                                // valideLongueur receives the description together with 255, and
                                // its result replaces sl.description before it is bound, so sl
                                // holds the value that was sent.
                                sl.description = valideLongueur(sl.description, 255);
                                mySqlCommand.Parameters.Add("@description", OleDbType.Char, 255).Value = sl.description;
                            }
                            if (sl.paramSL == null || sl.paramSL == "")
                                mySqlCommand.Parameters.Add("@paramSL", OleDbType.Char,255).Value = "";
                            else
                            {
                                // Example: a paramSL of 40 chars gives l = 41 and a declared size
                                // of 82.
                                int l = sl.paramSL.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@paramSL", OleDbType.Char, l * 2).Value = sl.paramSL;
                            }
                            // paramSL1 follows the same rule as paramSL: empty string for null or
                            // empty, otherwise size (length + 1) * 2.
                            if (sl.paramSL1 == null || sl.paramSL1 == "")
                                mySqlCommand.Parameters.Add("@paramSL1", OleDbType.Char, 255).Value = "";
                            else
                            {
                                int l = sl.paramSL1.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@paramSL1", OleDbType.Char, l * 2).Value = sl.paramSL1;
                            }
                            mySqlCommand.Connection = myConnection;

                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsUpdate: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes level id and its whole subtree on a connection the caller has already opened and
        /// will close. Children, found by level = id, are removed depth-first before their parent.
        /// Next, every Schedules row with SLevel = id goes through detruitSchedule, and the level
        /// row itself is deleted last. Nothing is caught here, so an exception stops the walk after
        /// the rows deleted so far and reaches the caller.
        /// </summary>
        public void ScheduleLevelsDelete1(ref System.Data.OleDb.OleDbConnection myConnection, int id)
        {
            List<int> listeAFaire = new List<int>();

            // suppression des ScheduleLevels de plus bas niveau
            System.Data.OleDb.OleDbDataReader dataReader;
            // Rows whose level column holds id are the direct children, because sub-levels are
            // inserted with their parent's compteur in level.
            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM ScheduleLevels WHERE ((ScheduleLevels.level)=" + id.ToString() + ");");
            mySqlCommand.Connection = myConnection;

            dataReader = mySqlCommand.ExecuteReader();
            // Ids are collected first and the reader is closed before recursing, so the nested
            // commands on this same connection run with no reader still open on it. A NULL or 0 id
            // is skipped.
            while (dataReader.Read())
            {
                int ID = 0;
                if (!dataReader.IsDBNull(0)) { ID = dataReader.GetInt32(0); }
                if (ID != 0) listeAFaire.Add(ID);
            }
            dataReader.Close();
            dataReader.Dispose();

            // Example: level 5 with children 8 and 9, where 9 has child 12, deletes rows in the
            // order 8, 12, 9, then 5; each level's schedules go just before its own row.
            for (int j = 0; j < listeAFaire.Count; j++)
            {
                ScheduleLevelsDelete1(ref myConnection, listeAFaire[j]);
            }

            // A fresh list keeps the child ids out of the schedule loop that follows.
            listeAFaire = new List<int>();

            // suppression des Schedules du level à supprimer
            mySqlCommand = new System.Data.OleDb.OleDbCommand("SELECT * FROM Schedules WHERE ((Schedules.SLevel)=" + id.ToString() + ");");
            mySqlCommand.Connection = myConnection;

            dataReader = mySqlCommand.ExecuteReader();
            while (dataReader.Read())
            {
                int ID = 0;
                if (!dataReader.IsDBNull(0)) { ID = dataReader.GetInt32(0); }
                if (ID != 0) listeAFaire.Add(ID);
            }
            dataReader.Close();
            dataReader.Dispose();

            for (int j = 0; j < listeAFaire.Count; j++)
            {
                // detruitSchedule receives this same connection, so its work runs on the open
                // connection too.
                detruitSchedule(ref myConnection, listeAFaire[j]);
            }

            // The level row is deleted only after every child and every schedule that points at it
            // has been handled.
            mySqlCommand = new System.Data.OleDb.OleDbCommand("DELETE * FROM ScheduleLevels WHERE (((ScheduleLevels.compteur)=" + id.ToString() + "));");
            mySqlCommand.Connection = myConnection;
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Dispose();
        }


        /// <summary>
        /// Opens a connection and hands it to ScheduleLevelsDelete1, which does the recursive
        /// delete. Any exception thrown during the walk ends up in error, and the connection is
        /// closed in finally.
        /// </summary>
        public void ScheduleLevelsDelete(int id)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    ScheduleLevelsDeleteCE(id);
                    return;

                case 2:
                    ScheduleLevelsDeleteSQL(id);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Passing the connection by reference lets the whole recursion share
                            // one open connection, which this method owns and closes.
                            ScheduleLevelsDelete1(ref myConnection, id);
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a new level under master for company_ID and returns its compteur, or 0 if
        /// anything in the OleDb path fails. master goes into the level column, which is how
        /// ScheduleLevelsDelete1 later finds the new row as a child. name, paramSL and masterLevel
        /// are stored as given, with a null name or a null or empty paramSL stored as an empty
        /// string; description and paramSL1 are left unset.
        /// </summary>
        public int ScheduleLevelsAddSubLevel(int company_ID, int master, string name,
            string paramSL,int masterLevel)
        {
            int id = 0;
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return ScheduleLevelsAddSubLevelCE(company_ID, master, name, paramSL, masterLevel);

                case 2:
                    return ScheduleLevelsAddSubLevelSQL(company_ID, master, name, paramSL, masterLevel);

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                           //Insertion de la nouvelle sous catégorie
                            SQLText = "INSERT INTO ScheduleLevels([name],[level],[masterLevel],[paramSL],[company_ID]) VALUES (";
                            // Two ? markers take name and then paramSL; master, masterLevel and
                            // company_ID are quoted literals. For example, master 5, masterLevel 2
                            // and company_ID 7 give VALUES (?,'5','2',?,'7');
                            SQLText += "?,";         // Name
                            SQLText += "'" + master.ToString() + "',";
                            SQLText += "'" + masterLevel.ToString() + "',";
                            SQLText += "?,";    //paramSL
                            SQLText += "'" + company_ID.ToString() + "');"; // company_ID

                            // This runs before the null check; concatenating a null name adds
                            // nothing to the message.
                            TVT.AjouteDebug("ScheduleLevelsAddSubLevel:" + master.ToString()+" name:"+name);
                            // A null name is replaced by "" so the bound value is always a string.
                            if (name == null)
                                name = "";

                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            mySqlCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            if (paramSL == null || paramSL == "")
                                mySqlCommand.Parameters.Add("@paramSL", OleDbType.Char, 255).Value = "";
                            else
                            {
                                // Example: a paramSL of 9 chars gives l = 10 and a declared size
                                // of 20.
                                int l = paramSL.Length;
                                l++;
                                mySqlCommand.Parameters.Add("@paramSL", OleDbType.Char, l * 2).Value = paramSL;
                            }
                            mySqlCommand.Connection = myConnection;
                            mySqlCommand.ExecuteNonQuery();

                            // As in SLicenseAddProfile, @@Identity has to be read on this
                            // connection right after the insert, before finally closes it.
                            SQLText = "Select @@Identity";
                            mySqlCommand.CommandText = SQLText;
                            id = (int)mySqlCommand.ExecuteScalar();

                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleLevelsAddSubLevel: duration of SQL: " + t1.ToString() + "ms");
            }

            return id;
        }


        /// <summary>
        /// Returns the ScheduleGroups row whose compteur equals ID, or null when there is none or
        /// the OleDb query throws. Only the first row is read. Columns 0 to 9 map by position to
        /// compteur, level, name, company_ID, dirType, _duration, title, description, paramSEI and
        /// condSEI.
        /// </summary>
        public ScheduleGroups getScheduleGroups(int ID)
        {
            ScheduleGroups schGroup = null;

            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return getScheduleGroupsCE(ID);

                case 2:
                    return getScheduleGroupsSQL(ID);

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            SQLText = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.compteur)=" + ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);

                            mySqlCommand.Connection = myConnection;
                            
                            System.Data.OleDb.OleDbDataReader dataReader = mySqlCommand.ExecuteReader();
                            // if instead of while: compteur selects at most one row, and schGroup
                            // stays null when Read finds nothing.
                            if (dataReader.Read())
                            {
                                schGroup = new ScheduleGroups();
                                if (!dataReader.IsDBNull(0)) { schGroup.compteur = dataReader.GetInt32(0); }
                                if (!dataReader.IsDBNull(1)) { schGroup.level = dataReader.GetInt32(1); }
                                if (!dataReader.IsDBNull(2)) { schGroup.name = dataReader.GetString(2); }
                                if (!dataReader.IsDBNull(3)) { schGroup.company_ID = dataReader.GetInt32(3); }
                                if (!dataReader.IsDBNull(4)) { schGroup.dirType = dataReader.GetInt32(4); }
                                if (!dataReader.IsDBNull(5)) { schGroup._duration = dataReader.GetInt32(5); }
                                if (!dataReader.IsDBNull(6)) { schGroup.title = dataReader.GetString(6); }
                                if (!dataReader.IsDBNull(7)) { schGroup.description = dataReader.GetString(7); }
                                if (!dataReader.IsDBNull(8)) { schGroup.paramSEI = dataReader.GetString(8); }
                                if (!dataReader.IsDBNull(9)) { schGroup.condSEI = dataReader.GetString(9); }
                            }
                            dataReader.Close();
                            dataReader.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        // On failure schGroup is still null, so a caller cannot tell a missing row
                        // from an error without checking error.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + t1.ToString() + "ms");
            }
            return schGroup;
        }

        /// <summary>
        /// Returns the company's ScheduleGroups rows sorted by name, mapping columns the same way
        /// getScheduleGroups does. When the company has none, a root group named Groups with level
        /// 0, dirType 1 and Duration 0 is inserted and returned, in the same way
        /// getScheduleLevelsList creates its Master Level root.
        /// </summary>
        public List<ScheduleGroups> getScheduleGroupsList(int company_ID) {
            List<ScheduleGroups> schGroupsList = new List<ScheduleGroups>();

            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    return getScheduleGroupsListCE(company_ID);

                case 2:
                    return getScheduleGroupsListSQL(company_ID);

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            SQLText = "SELECT * FROM ScheduleGroups WHERE (((ScheduleGroups.company_ID)=" + company_ID.ToString() + ")) ORDER BY ScheduleGroups.name;";
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);

                            mySqlCommand.Connection = myConnection;
                            
                            System.Data.OleDb.OleDbDataReader dataReader = mySqlCommand.ExecuteReader();

                            while (dataReader.Read())
                            {
                                ScheduleGroups schGroup = new ScheduleGroups();
                                if (!dataReader.IsDBNull(0)) { schGroup.compteur = dataReader.GetInt32(0); }
                                if (!dataReader.IsDBNull(1)) { schGroup.level = dataReader.GetInt32(1); }
                                if (!dataReader.IsDBNull(2)) { schGroup.name = dataReader.GetString(2); }
                                if (!dataReader.IsDBNull(3)) { schGroup.company_ID = dataReader.GetInt32(3); }
                                if (!dataReader.IsDBNull(4)) { schGroup.dirType = dataReader.GetInt32(4); }
                                if (!dataReader.IsDBNull(5)) { schGroup._duration = dataReader.GetInt32(5); }
                                if (!dataReader.IsDBNull(6)) { schGroup.title = dataReader.GetString(6); }
                                if (!dataReader.IsDBNull(7)) { schGroup.description = dataReader.GetString(7); }
                                if (!dataReader.IsDBNull(8)) { schGroup.paramSEI = dataReader.GetString(8); }
                                if (!dataReader.IsDBNull(9)) { schGroup.condSEI = dataReader.GetString(9); }
                                schGroupsList.Add(schGroup);
                            }
                            dataReader.Close();
                            dataReader.Dispose();

                            // The root is created only when the result is empty; once a company
                            // has any group, no further Groups row is added.
                            if (schGroupsList.Count == 0)
                            {
                                // Only name is a ? marker; level, company_ID, dirType and Duration
                                // are literals, e.g. company_ID 7 gives VALUES
                                // (?,'0','7','1','0');
                                SQLText = "INSERT INTO ScheduleGroups([name],[level],[company_ID],[dirType],[Duration]) VALUES (";
                                SQLText += "?,";         // Name
                                SQLText += "'0',";       // level
                                SQLText += "'" + company_ID.ToString() + "',"; // company_ID
                                SQLText += "'1',";       // dirType
                                SQLText += "'0');";      // Duration
                                mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                                mySqlCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Groups";
                                mySqlCommand.Connection = myConnection;
                                mySqlCommand.ExecuteNonQuery();

                                // The new compteur comes from @@Identity on this connection.
                                // title, description, paramSEI and condSEI of sl0 stay at their
                                // defaults, matching the columns the insert left unset.
                                SQLText = "Select @@Identity";
                                mySqlCommand.CommandText = SQLText;
                                ScheduleGroups sl0 = new ScheduleGroups();
                                sl0.compteur = (int)mySqlCommand.ExecuteScalar();
                                sl0.level = 0;
                                sl0.name = "Groups";
                                sl0.company_ID = company_ID;
                                sl0.dirType = 1;
                                sl0._duration = 0;
                                schGroupsList.Add(sl0);

                                mySqlCommand.Dispose();
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // If the select or the root insert throws, the list returned holds
                        // whatever was added up to that point.
                        error = exp.Message;
                        TVT.AjouteDebug(error);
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("getScheduleGroupsList: duration of SQL: " + t1.ToString() + "ms");
            }
            return schGroupsList;
        }


        /// <summary>
        /// Changes only the name of the group whose compteur equals id. Like ScheduleLevelsRename,
        /// it writes the SQL text to TVT.AjouteDebug on every OleDb call.
        /// </summary>
        public void ScheduleGroupsRename(int id, String name)
        {
            System.Data.OleDb.OleDbConnection myConnection = null;
            String SQLText;

            int ms1 = Environment.TickCount & Int32.MaxValue;
            int t1;

            switch (TVT.typeDB)
            {
                case 1:
                    ScheduleGroupsRenameCE(id, name);
                    return;

                case 2:
                    ScheduleGroupsRenameSQL(id, name);
                    return;

                default:
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            SQLText = "UPDATE ScheduleGroups SET ScheduleGroups.[name]=?";
                            SQLText += " WHERE ((ScheduleGroups.compteur)=" + id.ToString() + ");";
                            TVT.AjouteDebug("ScheduleGroupsRename:" + SQLText);
                            
                            System.Data.OleDb.OleDbCommand mySqlCommand = new System.Data.OleDb.OleDbCommand(SQLText);
                            // The name is bound with size 50 to the single ? marker; the id is
                            // part of the text.
                            mySqlCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = name;
                            mySqlCommand.Connection = myConnection;

                            mySqlCommand.ExecuteNonQuery();
                            mySqlCommand.Dispose();
                        }
                    }
                    catch (Exception exp)
                    {
                        error = exp.Message;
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
                    break;
            }
            if (TVT.traceDuration)
            {
                t1 = (Environment.TickCount & Int32.MaxValue) - ms1;
                TVT.AjouteDebug("ScheduleGroupsRename: duration of SQL: " + t1.ToString() + "ms");
            }
        }
    }
}
