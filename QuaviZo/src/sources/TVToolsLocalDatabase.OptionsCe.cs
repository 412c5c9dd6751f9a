/*
 * Reads and writes the SQL Server CE copy of the scheduler data: company login and its connection
 * journal, company options in mainOptions, per-user options in usersOptions, and the lookup of day
 * schedules, plus backup, verify/repair and a provider check. Most methods open their own
 * SqlCeConnection, using myConnectionString for writes and myConnectionStringRead for reads. They
 * catch any exception into the shared error field and a TVT.AjouteDebug line, then close and
 * dispose the connection in finally. ConnectCE inserts a Journal row and hands its identity back
 * through BDDID, and sauveUserOptionsCE later uses that value to stamp the exit date on the same
 * row. When TVT.traceDuration is set, each timed method logs its elapsed milliseconds.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;


#pragma warning disable 0219

namespace QuaviZo.sources
{
    // TVToolsLocalDatabase implements an access layer to local database of TVTime SCheduler
    // using SQL Server CE.

    public partial class TVToolsLocalDatabase
    {
        // *****************   BACKUP DATABASE   ******************

        // DCR: backup database
        // backupDatabase makes a backup of the database in a folder given by user
        public void backupDatabase(string databasePath, string databaseName)
        {
            // This call runs before the try block, so an exception thrown by cleanBackupDatabase
            // reaches the caller instead of being logged here.
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                // calculate new file name
                DateTime dt = DateTime.Now;
                // The name is split at its last dot. For "tvt.sdf", a is 3 and name is "tvt", so
                // name2 becomes "tvt-" plus today's yyyy-MM-dd plus "." plus TVT.extDB. The
                // extension therefore comes from TVT.extDB, not from the source name. A name with
                // no dot gives a = -1, so Substring(0, -1) throws, and the outer catch only logs
                // it.
                int a = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(a + 1);
                string name = databaseName.Substring(0, a);
                string name2 = name + "-" + dt.ToString("yyyy-MM-dd") + "." + TVT.extDB;

                // The backup name carries the date but no time. A second call on the same day
                // finds the file already present and copies nothing, so there is at most one
                // backup per day.
                string newFileName = databasePath + "\\backups\\" + name2;
                string sourceFileName = databasePath + "\\" + databaseName;

                if (TVT.isFileExist(newFileName) == false)
                {
                    // Compaction is attempted only for the CE database type. Compact(null)
                    // rewrites the database in place using the engine's connection string. A
                    // failure is only recorded in error, and the copy below still goes ahead with
                    // the uncompacted file.
                    if (TVT.typeDB == TVTACCESS.CE)
                    {
                        // verify database and  compact 
                        try
                        {
                            SqlCeEngine engine = new SqlCeEngine(myConnectionString);
                            engine.Compact(null);
                            engine.Dispose();
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                    }
                    TVT.creeTousDirectory(newFileName);
                    // The copy runs after the compaction attempt, so when compaction succeeded the
                    // backup holds the compacted file.
                    File.Copy(sourceFileName, newFileName, true);
                }
            }
            catch (Exception ex)
            {
                // The method returns nothing, so callers cannot tell whether a backup was made; a
                // failure shows up only in the debug log.
                TVT.AjouteDebug("backupDatabase error:" + ex.Message);
            }
        }



        /// <summary>
        /// Performs two independent checks and returns false as soon as either fails, with error
        /// holding the exception message. The first check loads the SQL CE 4.0 assembly by its full
        /// strong name. The second checks that a provider factory is registered under the invariant
        /// name "System.Data.SqlServerCe.4.0". Only the exception types listed in the catch clauses
        /// are caught; any other exception type propagates to the caller.
        /// </summary>
        public  bool  IsV40Installed()
        {
            try
            {
                System.Reflection.Assembly.Load("System.Data.SqlServerCe, Version=4.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91");
            }
            catch (System.IO.FileNotFoundException e)
            {
                error = e.Message;
                return false;
            }

            try
            {
                // The returned factory is never used. All that matters is whether the lookup
                // throws, which it does for an unregistered invariant name or a configuration
                // problem.
                System.Data.Common.DbProviderFactory providerFactory = System.Data.Common.DbProviderFactories.GetFactory("System.Data.SqlServerCe.4.0");
            }
            catch (System.Configuration.ConfigurationException e)
            {
                error = e.Message;
                return false;
            }
            catch (ArgumentException e)
            {
                error = e.Message;
                return false;
            }
            // default exit     
            return true;
        }


        // DCR: test database consistency
        // repairDatabaseCE repairs a database. Return  "" if ok or the message if not fixed
        public string repairDatabaseCE(bool mode)
        {
            // Returns a status text built line by line with \r\n separators. A healthy database
            // yields "repairDatabaseCE: Database is OK", not an empty string, so callers should
            // test the text itself. When mode is true and the database verifies, Shrink is also
            // run.
            string retstr = "";
            // verify database and   shrink 
            try
            {
                SqlCeEngine engine = new SqlCeEngine(myConnectionString);
                // Verify runs against the database named in myConnectionString. Only when it fails
                // does the method attempt the repair path, and that path returns early without
                // shrinking.
                if (!engine.Verify())
                {
                    retstr = "repairDatabaseCE: Database is corrupted.";
                    try
                    {
                        // DeleteCorruptedRows repairs by dropping rows that cannot be read, so
                        // data can be lost. An exception here is appended to the message, and the
                        // method then verifies the database again.
                        engine.Repair(null, RepairOption.DeleteCorruptedRows);
                    }
                    catch (Exception ex)
                    {
                        retstr += "\r\nrepairDatabaseCE exception error:" + ex.Message;
                    }
                    // The second Verify decides the final line. For example, a corrupted database
                    // that repairs cleanly returns two lines: "Database is corrupted." followed by
                    // "Now Database is OK".
                    if (!engine.Verify())
                    {
                        retstr += "\r\nalways corrupted";
                    }
                    else
                    {
                        retstr += "\r\nNow Database is OK";
                    }
                    return retstr;
                }
                retstr = "repairDatabaseCE: Database is OK";
                if (mode)
                    engine.Shrink();
            }
            catch (Exception ex)
            {
                // An exception from Verify or Shrink is appended to whatever text was built so
                // far. If Verify itself threw, retstr is still empty, so the result starts with
                // the \r\n separator.
                retstr += "\r\nrepairDatabaseCE exception error2:" + ex.Message;
            }

            return retstr;
        }

        //  ************************ FONCTION CONNECT **********************************

        // DCR: connection authentification
        // ConnectCE search for a connection given by password and Company in Companies table
        // and return companyID on success. Returns "0" if fails
        public string ConnectCE(string myPassword, string myCompany,
                                        ref int BDDID, string user, ref string codeServer, ref int prot)
        {
            // All outputs are reset first, so a failed login leaves error holding a message (or
            // null if nothing threw), prot and BDDID at 0, and the return value "0". The return
            // value is the matching row's companyID as text.
            error = null;
            prot = 0;
            string retstr = "0";
            BDDID = 0;
            SqlCeConnection myConnection = null;
            // Masking TickCount with Int32.MaxValue clears the sign bit, so the start stamp stays
            // non-negative after TickCount wraps to negative values.
            int clk1 = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // verifier si la colonne key existe. Sinon la creer. Ajoute le 2019/10/28
                    updateDatabaseDefinitionCE(ref myConnection);

                    // The ? placeholders are bound by position. The parameters must therefore be
                    // added in this order, name then password; the @ names are only labels.
                    String mysql = "SELECT * FROM Companies WHERE ((Name=?) AND (password=?));";
                    TVT.AjouteDebug("ConnectCE query=" + mysql);
                    // read Companies database (Call of local SELECT, Result parsing)
                    SqlCeCommand IDCMD = new SqlCeCommand(mysql);
                    // A null company or password is sent as an empty string, so neither parameter
                    // ever carries null.
                    IDCMD.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = myCompany ?? "";
                    IDCMD.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = myPassword ?? "";
                    IDCMD.Connection = myConnection;
                    SqlCeDataReader SQLReader = IDCMD.ExecuteReader();
                    // Only the first matching row is used, even if several companies share the
                    // same name and password.
                    if (SQLReader.Read())
                    {
                        // key1 contient le type de protection du mot de passe : 
                        // si =1 le mot de passe est protege
                        retstr = SQLReader["key1"].ToString();
                        // prot receives the parsed key1 value. A parse failure is swallowed and
                        // leaves prot at 0. retstr holds the key1 text only briefly before the
                        // companyID overwrites it.
                        try
                        {
                            prot = myIntParse(retstr);
                        }
                        catch { }
                        retstr = SQLReader["companyID"].ToString();    // get company ID le  ajout de ="*" a permit de corriger le probleme elimination des  blancs superflus

                        // ToString on a DBNull column gives an empty string, so a NULL key column
                        // yields "" in codeServer.
                        codeServer = SQLReader["key"].ToString();
                        if (codeServer == null)
                            codeServer = "";
                    }
                    SQLReader.Close();
                    SQLReader.Dispose();

                    // The journal is written only after a successful match. The connection time
                    // goes in as literal text in yyyy-MM-dd HH:mm:ss form, while the user name
                    // goes through the single positional parameter.
                    if (retstr != "0")  // add new  time stamp in journal
                        {
                        String ConnexionTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        mysql = "INSERT INTO Journal([user],[connexionDate]) VALUES (";
                        mysql += "?,";
                        mysql += "'" + ConnexionTime + "');";
                        IDCMD = new System.Data.SqlServerCe.SqlCeCommand(mysql);
                        if (user == null)
                            IDCMD.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                        else
                            IDCMD.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                        IDCMD.Connection = myConnection;
                        IDCMD.ExecuteNonQuery();
                        // get the identity of the line inserted (BDDID).
                        // This is used in sauveUserOptions
                        string mysql2 = "Select @@Identity";
                        // The same command and connection are reused, so @@Identity returns the
                        // identity generated by the Journal INSERT just executed.
                        // sauveUserOptionsCE later matches this value against Journal.IDMachine to
                        // set the exit date.
                        IDCMD.CommandText = mysql2;
                        BDDID = Convert.ToInt32(IDCMD.ExecuteScalar());
                        IDCMD.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // If the journal insert or the identity read fails after a match, the method still
                // returns the company ID, but error is set and BDDID stays 0.
                if (ex.Message != null)
                    TVT.AjouteDebug("ConnectCE error:" + ex.Message);
                error = ex.Message;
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
                // The measured time covers opening the connection, both statements and closing it.
                // It is logged only when TVT.traceDuration is on.
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("Connect: duration of SQL: " + clk2.ToString() + "ms");
            }

            return retstr;
        }

        // DCR: create a new Company
        // CreateOptionsCE create a new set of options (default values) and insert into mainOptions table 
        public TVTOptionsEVW CreateOptionsCE(int company_ID, int masterCompany_ID)
        {
            // Creates the mainOptions row for company_ID, fills it, and returns the stored
            // options. The insert gives only company_ID, so every other column takes the table's
            // defaults until sauveOptions overwrites them. An insert failure is only logged, and
            // the save and reload below still run.
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);
            TVTOptionsEVW tvto = null;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String mysql = "INSERT INTO mainOptions([company_ID]) VALUES (";
                    // The integer ID is written as a quoted literal, and the database converts it
                    // to the column type.
                    mysql = mysql + "'" + company_ID.ToString() + "');";
                    SqlCeCommand IDCMD = new SqlCeCommand(mysql);
                    IDCMD.Connection = myConnection;
                    IDCMD.ExecuteNonQuery();
                    IDCMD.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("CreateOptionsCE error=" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("CreateOptions: duration of SQL: " + clk2.ToString() + "ms");
            }

            // A non-zero masterCompany_ID copies that company's options into the new company. Zero
            // saves a freshly constructed TVTOptionsEVW, so the new company starts with that
            // object's defaults.
            if (masterCompany_ID != 0)
            {
                tvto = chargeOptions(masterCompany_ID, false);
                sauveOptions(tvto, company_ID);
            }
            else
            {
                tvto = new TVTOptionsEVW();
                sauveOptions(tvto, company_ID);
            }

            // Reloads from the database so that the caller receives what was actually stored, not
            // the in-memory object passed to the save.
            tvto = chargeOptions(company_ID, false);
            return tvto;
        }

        // DCR: options utility
        // chargeOptionsCE returns the options of a particulary company in mainOptions table
        public TVTOptionsEVW chargeOptionsCE(int company_ID)
        {
            // Returns the options from the first mainOptions row for company_ID. It returns null
            // when there is no row or when an exception is thrown before the object is created.
            // The read-only connection string is used here.
            TVTOptionsEVW tvto = null;
            error = null;
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mysql = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(mysql);
                    myCommand.Connection = myConnection;
                    // CloseConnection makes closing the reader also close the connection. The
                    // State check in finally therefore finds it already closed and only disposes
                    // it.
                    SqlCeDataReader SQLReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);


                    if (SQLReader.Read())
                    {
                        tvto = new TVTOptionsEVW();

                        // A NULL column comes back as DBNull rather than null, and its ToString is
                        // the empty string, so such a column loads as "".
                        if (SQLReader["tvtoolsLocalDir"] != null)
                        {
                            tvto.tvtoolsLocalDir = SQLReader["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            tvto.tvtoolsLocalDir = null;
                        }

                        // Column names are built from the 1-based index: i = 0 reads bufSX1 and
                        // bufVX1, up to bufSX{optionsNumber}. A missing column throws out of the
                        // loop. In that case the method returns a partly filled object, not null,
                        // with error set.
                        for (int i = 0; i < tvto.optionsNumber; i++)
                        {
                            string Fieldsx = "bufSX" + (i + 1).ToString();
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufSX[i] = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufSX[i] = null;
                            }

                            Fieldsx = "bufVX" + (i + 1).ToString();
                            if (SQLReader[Fieldsx] != null)
                            {
                                string str = SQLReader[Fieldsx].ToString();
                                // The numeric option is read as text and converted through
                                // myIntParse.
                                tvto.bufVX[i] = myIntParse(str);
                            }
                            else
                            {
                                tvto.bufVX[i] = 0;
                            }
                        }

                        // check if options are compatible  : if Videosdir is set but Videodir not set
                        if (tvto.bufSX[11] == null || tvto.bufSX[11] == "")
                        {
                            if (tvto.bufSX[10] != null && tvto.bufSX[10] != "")
                            {
                                // put videos in video directory instead of video applic directory
                                tvto.bufSX[11] = tvto.bufSX[10] + "/videos";
                            }
                        }
                        // load memo options
                        try
                        {
                            string Fieldsx = "bufMemo1";
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufMemo1 = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            }

                            Fieldsx = "bufMemo2";
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufMemo2 = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            }
                        }
                        catch { }
                        // The shared ok field is set to 1 only when a row was loaded. It is never
                        // set back to 0 in this method, so it keeps its earlier value when no row
                        // is found.
                        ok = 1;
                    }
                    SQLReader.Close();
                    SQLReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("chargeOptionsCE error=" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + clk2.ToString() + "ms");
            }
            return tvto;
        }

        // sauvOptionsCE modifies the options of mainOptions
        // The mainOptions line is created if missing and you have supply ALL the fields
        public void sauveOptionsCE(TVTOptionsEVW tvto, int company_ID)
        {
            // Makes sure the company's mainOptions row exists, then writes every option in one
            // UPDATE. Failures leave error set and are logged, and nothing is returned.
            error = null;
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Verifier si la ligne existe. Sinon la creer
                    string mysql = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(mysql);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader SQLReader = myCommand.ExecuteReader();
                    // If no row exists, a bare one is inserted with only company_ID, so the UPDATE
                    // below always has a row to match.
                    if (SQLReader.Read())
                    {
                        // on a une ligne. OK
                    }
                    else
                    {
                        TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        mysql = "INSERT INTO mainOptions([company_ID]) VALUES (";
                        mysql = mysql + "'" + company_ID.ToString() + "');";
                        myCommand = new SqlCeCommand(mysql);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    SQLReader.Close();
                    SQLReader.Dispose();

                    // MAJ de la ligne
                    mysql = "UPDATE mainOptions SET ";
                    mysql += "tvtoolsLocalDir=?,";
                    int i = 0;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        mysql = mysql + " mainOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString() + "',";
                    }
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        mysql = mysql + " mainOptions.[bufSX" + (i + 1).ToString() + "]=?,";
                    }
                    mysql = mysql + " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    myCommand = new SqlCeCommand(mysql);

                    // Parameters are positional, so they must be added in placeholder order:
                    // tvtoolsLocalDir, then bufSX1 through bufSXn, then bufMemo1 and bufMemo2. The
                    // bufVX values need no parameters because they are embedded as literals.
                    // tvtoolsLocalDir is declared with size 50.
                    myCommand.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string arg = "@bufSX" + (i + 1).ToString();
                        // A null bufSX entry is stored as "", so after a save and reload it comes
                        // back as "" rather than null.
                        if (tvto.bufSX[i] == null)
                            myCommand.Parameters.Add(arg, SqlDbType.NVarChar, 255).Value = "";
                        else
                            myCommand.Parameters.Add(arg, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                    }
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // A non-empty memo gets a parameter size of twice its length plus one. For
                        // example, "abc" gives l = 4 and a size of 8. An empty or null memo is
                        // stored as "" with size 255.
                        int l = tvto.bufMemo1.Length;
                        l++;
                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, l * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = tvto.bufMemo2.Length;
                        l++;
                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, l * 2).Value = tvto.bufMemo2;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("sauveOptionsCE error=" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + clk2.ToString() + "ms");
            }

        }

        // DCR: User Options utility

        // chargeUserOptionsCE returns the options of a particulary user
        // in userOptions table
        public TVTUserOptions chargeUserOptionsCE(int userNum)
        {
            // Loads the first usersOptions row for userNum with the same column scheme as
            // chargeOptionsCE, but there is no tvtoolsLocalDir and no video-folder default. It
            // returns null when there is no row. If an exception occurs after the object is
            // created, it returns a partly filled object with error set.
            TVTUserOptions tvto = null;
            error = null;
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mysql = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(mysql);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader SQLReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);


                    if (SQLReader.Read())
                    {
                        tvto = new TVTUserOptions();

                        for (int i = 0; i < tvto.optionsNumber; i++)
                        {
                            // sx options management
                            string Fieldsx = "bufSX" + (i + 1).ToString();
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufSX[i] = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufSX[i] = null;
                            }

                            Fieldsx = "bufVX" + (i + 1).ToString();
                            if (SQLReader[Fieldsx] != null)
                            {
                                string str = SQLReader[Fieldsx].ToString();
                                tvto.bufVX[i] = myIntParse(str);
                            }
                            else
                            {
                                tvto.bufVX[i] = 0;
                            }
                        }

                        // load memo options
                        try
                        {
                            string Fieldsx = "bufMemo1";
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufMemo1 = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            }

                            Fieldsx = "bufMemo2";
                            if (SQLReader[Fieldsx] != null)
                            {
                                tvto.bufMemo2 = SQLReader[Fieldsx].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            }
                        }
                        catch { }
                        // As in chargeOptionsCE, the shared ok field is only ever set to 1 here,
                        // never cleared.
                        ok = 1;
                    }
                    SQLReader.Close();
                    SQLReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("chargeUserOptionsCE error=" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + clk2.ToString() + "ms");
            }
            return tvto;
        }

        // sauvUserOptionsCE modifies the options of userOptions
        // The userOptions line may not be  already created 
        public void sauveUserOptionsCE(TVTUserOptions tvto, int userNum, int BDDID)
        {
            // Saves the user's options, creating the usersOptions row if needed. It then writes
            // the exit time on the Journal row whose IDMachine equals BDDID, the identity that
            // ConnectCE returned. If BDDID is 0, as ConnectCE leaves it on failure, that update
            // targets IDMachine 0.
            error = null;
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);


            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Verifier si la ligne existe. Sinon la creer
                    string mysql = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(mysql);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader SQLReader = myCommand.ExecuteReader();
                    int found = 0;
                    if (SQLReader.Read())
                    {
                        // on a une ligne. OK
                        found = 1;
                    }
                    // The reader is closed before the INSERT runs, and the found flag carries the
                    // result past it.
                    SQLReader.Close();
                    SQLReader.Dispose();

                    if (found == 0)
                    {
                        mysql = "INSERT INTO usersOptions([userNum]) VALUES (";
                        mysql = mysql + "'" + userNum.ToString() + "');";
                        myCommand = new SqlCeCommand(mysql);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                    // MAJ de la ligne
                    mysql = "UPDATE usersOptions SET";
                    int i = 0;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        mysql = mysql + " usersOptions.[bufSX" + (i + 1).ToString() + "]=?,";
                        mysql = mysql + " usersOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString() + "',";
                    }

                    mysql = mysql + " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    myCommand = new SqlCeCommand(mysql);
                    // The literals take no parameters, so the positional order is still bufSX1
                    // through bufSXn and then the two memos, the same order the placeholders
                    // appear in the text.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string arg = "@bufSX" + (i + 1).ToString();
                        if (tvto.bufSX[i] == null)
                            myCommand.Parameters.Add(arg, SqlDbType.NVarChar, 255).Value = "";
                        else
                            myCommand.Parameters.Add(arg, SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                    }
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The memo sizing works as in sauveOptionsCE: (length + 1) * 2, so a
                        // 10-character memo gets size 22.
                        int l = tvto.bufMemo1.Length;
                        l++;
                        myCommand.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, l * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int l = tvto.bufMemo2.Length;
                        l++;
                        myCommand.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, l * 2).Value = tvto.bufMemo2;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // update exit time stamp in Journal table
                    String ExitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // The exit time is written in the same yyyy-MM-dd HH:mm:ss text form that
                    // ConnectCE uses for connexionDate. An exception in the options update skips
                    // this step.
                    mysql = "UPDATE Journal SET";
                    mysql = mysql + " Journal.[exitDate]='" + ExitTime + "'";
                    mysql = mysql + " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(mysql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("sauveUserOptionsCE error= " + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + clk2.ToString() + "ms");
            }
        }



        //  ************ DCR: functions for schedules ***********

        // chercheSemaineCE loads all schedule from the database for a given level and 
        // with a beginning at date debutJournee and for several consecutive days : dayNumber

        // mode can have 3 values     0 normal    1 demo      2 jf
        public List<Schedule> chercheSemaineCE(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            // Returns one list entry per requested day, with null for a day that has no schedule.
            // A mode other than 0, 1 or 2 returns an empty list. When a later day resolves to a
            // schedule already in the list, that entry gets STypeTrouve 4 and TrouveCompteurS set
            // to the earlier index, and its elements are not read again. On an exception, the list
            // built so far is returned.
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);

            List<Schedule> formulaire = new List<Schedule>();

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();


                    // seek <dayNumber> schedules

                    switch (mode)
                    {
                        case 0:
                            {
                                for (int i = 0; i < dayNumber; i++)
                                {
                                    // copy beginning date to DateTime structure
                                    Int64 d1 = debutJournee.Ticks;

                                    // add 24h*i  in ticks (time interval unit) 
                                    d1 += i * TimeSpan.TicksPerDay;
                                    // Each day is the start date plus i whole days in ticks, so
                                    // the time of day in debutJournee is kept.
                                    DateTime d2 = new System.DateTime(d1);

                                    // determiner quel jour de la semaine il est 
                                    int dayOfWeek2 = (int)d2.DayOfWeek;
                                    // dimanche  est le premier jour  : on le met a la fin : passe de 0..6 a 1....0
                                    if (dayOfWeek2 == 0)
                                        dayOfWeek2 = 6;
                                    else
                                        dayOfWeek2--;

                                    // We seek for the matching schedule
                                    Schedule seek_Schedule = trouveScheduleCE(ref myConnection, d2, dayOfWeek2, levelID);
                                    if (seek_Schedule != null)
                                    {
                                        // check if this schedule is not already found
                                        int found = 0;
                                        if (formulaire.Count > 0)
                                        {
                                            // This is a linear scan over earlier days by
                                            // CompteurS. Null entries for missing days are
                                            // skipped.
                                            for (int j = 0; j < formulaire.Count; j++)
                                            {
                                                if (formulaire[j] != null &&
                                                    seek_Schedule.CompteurS == formulaire[j].CompteurS)
                                                {
                                                    seek_Schedule.STypeTrouve = 4;
                                                    // pointer to the identical schedule
                                                    seek_Schedule.TrouveCompteurS = j;
                                                    found = 1;
                                                    break;
                                                }
                                            }
                                        }
                                        // Elements are loaded only for the first occurrence of a
                                        // schedule. Later duplicates rely on TrouveCompteurS to
                                        // reach the loaded copy.
                                        if (found == 0)
                                        {
                                            readAllSElementOfScheduleCE(ref myConnection, seek_Schedule);
                                        }
                                        formulaire.Add(seek_Schedule);
                                    }
                                    else
                                    {
                                        // schedule not found
                                        formulaire.Add(null);
                                    }
                                } // for
                                break;
                            }
                        case 1:
                            {
                                // read models schedules
                                DateTime Model = new System.DateTime(1900, 1, 1);
                                // Demo mode looks up the single model schedule stored under
                                // 1900-01-01, with -2 as the weekday argument. Its elements are
                                // read once.
                                Schedule seek_Schedule = trouveScheduleCE(ref myConnection, Model, -2, levelID);
                                if (seek_Schedule != null)
                                {
                                    readAllSElementOfScheduleCE(ref myConnection, seek_Schedule);
                                    formulaire.Add(seek_Schedule);
                                    // we duplicate the model schedule : this is plus efficient than query database several time
                                    if (dayNumber > 1)
                                    {
                                        // The extra days are copies of the model, each marked as a
                                        // duplicate of index 0. With dayNumber 0 or 1, the list
                                        // still holds exactly one entry.
                                        for (int i = 1; i < dayNumber; i++)
                                        {
                                            Schedule copieSchedule = seek_Schedule.copySchedule();
                                            copieSchedule.STypeTrouve = 4;
                                            copieSchedule.TrouveCompteurS = 0;
                                            formulaire.Add(copieSchedule);
                                        }
                                    }
                                }
                                else
                                {
                                    // schedule not found: one null entry per day
                                    formulaire.Add(null);
                                    for (int i = 1; i < dayNumber; i++) formulaire.Add(null);
                                }
                                break;
                            }
                        case 2:
                            {
                                // attention on doit avancer l'indice chaque jour car on renseigne SDay a 1900=1 (lundi)..dimanche 1900-7
                                int jour = 0;
                                // The start date selects an offset from 1900-02-01 through
                                // 1900-02-07. Any other date leaves the offset at 0, the
                                // 1900-02-01 entry. These are the same dates that
                                // modifieScheduleDemoCE writes into SDay.
                                if (debutJournee == new System.DateTime(1900, 2, 1)) jour = 0;
                                if (debutJournee == new System.DateTime(1900, 2, 2)) jour = 1;
                                if (debutJournee == new System.DateTime(1900, 2, 3)) jour = 2;
                                if (debutJournee == new System.DateTime(1900, 2, 4)) jour = 3;
                                if (debutJournee == new System.DateTime(1900, 2, 5)) jour = 4;
                                if (debutJournee == new System.DateTime(1900, 2, 6)) jour = 5;
                                if (debutJournee == new System.DateTime(1900, 2, 7)) jour = 6;

                                for (int i = 0; i < dayNumber; i++)
                                {
                                    // The offset wraps within those seven dates. For example, a
                                    // start of 1900-02-06 (jour 5) with i = 3 gives jj = 1, which
                                    // is 1900-02-02.
                                    int jj = (jour + i) % 7;
                                    DateTime JF = new System.DateTime(1900, 2, jj + 1);

                                    // DCR: search for schedule that match the JF date
                                    Schedule seek_Schedule = trouveScheduleCE(ref myConnection, JF, -2, levelID);
                                    if (seek_Schedule != null)
                                    {
                                        // check if this schedule is not already found
                                        int found = 0;
                                        if (formulaire.Count > 0)
                                        {
                                            for (int j = 0; j < formulaire.Count; j++)
                                            {
                                                if (formulaire[j] != null &&
                                                    seek_Schedule.CompteurS == formulaire[j].CompteurS)
                                                {
                                                    seek_Schedule.STypeTrouve = 4;
                                                    // pointer to the identical schedule
                                                    seek_Schedule.TrouveCompteurS = j;
                                                    found = 1;
                                                    break;
                                                }
                                            }
                                        }
                                        if (found == 0)
                                        {
                                            readAllSElementOfScheduleCE(ref myConnection, seek_Schedule);
                                        }
                                        formulaire.Add(seek_Schedule);
                                    }
                                    else
                                    {
                                        // schedule not found
                                        formulaire.Add(null);
                                    }
                                } // for : dayNumber

                                break;
                            }
                    }
                }
            }


            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("dans ChercheSemaine Error:" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("chercheSemaine: duration of SQL: " + clk2.ToString() + "ms");
            }

            return formulaire;
        }

        // this function modify a demo schedule to simulate an actual day
        public void modifieScheduleDemoCE(int id)
        {
            // Rewrites the SDay of schedule id so that it falls on today's weekday within the
            // 1900-02-01 to 1900-02-07 range that chercheSemaineCE mode 2 reads. Failures are only
            // logged into error.
            SqlCeConnection myConnection = null;
            int clk1 = (Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mysql;
                    // determiner quel jour de la semaine il est 
                    // .NET stocke les jours de la semaine de   dimanche a samedi avec dimanche = 0
                    DateTime d2 = DateTime.Now;
                    int dayOfWeek2 = (int)d2.DayOfWeek;
                    // dimanche  est le premier jour  : on le met a la fin : passe de 0..6 a 1....0
                    if (dayOfWeek2 == 0)
                        dayOfWeek2 = 7;

                    DateTime dj = new DateTime(1900, 2, dayOfWeek2);
                    // The day is written as a date-only literal. The literal dashes in the format
                    // string keep the text the same whatever the current culture.
                    String Sday = dj.ToString("yyyy-MM-dd");

                    // change day of week
                    mysql = "UPDATE Schedules SET";
                    mysql = mysql + " Schedules.[SDay]='" + Sday + "'";
                    mysql = mysql + " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                    SqlCeCommand mysql_cmd;
                    mysql_cmd = new SqlCeCommand(mysql);
                    mysql_cmd.Connection = myConnection;
                    mysql_cmd.ExecuteNonQuery();
                    mysql_cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("modifieScheduleDemo:" + error);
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
                Int32 clk2 = (Environment.TickCount & Int32.MaxValue) - clk1;
                TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + clk2.ToString() + "ms");
            }
        }

        // trouveSiScheduleExisteCE test if the Schedule exist with date1 and levelID,
        // if yes return its unique number
        public int trouveSiScheduleExisteCE(DateTime date1, int levelID, bool mustDelete)
        {
            // Returns the CompteurS of the first schedule whose SDay and SLevel match, or 0 if
            // none does. When mustDelete is true and a match is found, that schedule is deleted,
            // and its number is still returned.
            int retstr = 0;

            SqlCeConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // date1 is written in a fixed invariant format, so the text compared with SDay
                    // does not depend on the current culture.
                    String mysql = "SELECT TOP 1 Schedules.* FROM Schedules" +
                        " WHERE (((Schedules.SDay)='" + date1.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                        + "') AND ((Schedules.SLevel)=" + levelID.ToString()
                        + ") );";
                    SqlCeCommand IDCMD = new SqlCeCommand(mysql);
                    IDCMD.Connection = myConnection;
                    SqlCeDataReader SQLReader = IDCMD.ExecuteReader();

                    if (SQLReader.Read())
                    {
                        // readScheduleCE builds the Schedule from the current row. Only its
                        // CompteurS is kept.
                        Schedule columnPTR = readScheduleCE(SQLReader);
                        if (columnPTR != null)
                        {
                            retstr = columnPTR.CompteurS;
                        }
                    }
                    SQLReader.Close();
                    SQLReader.Dispose();

                    // The lookup used the read connection string. Deletion reopens the connection
                    // with myConnectionString, and the finally block disposes whichever connection
                    // is open last.
                    if (mustDelete && retstr != 0)
                    {
                        // close the read connection and open a writable one
                        if (myConnection.State == System.Data.ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // If the delete throws, the catch records error, yet the found number
                            // is still returned. A non-zero result therefore does not prove that
                            // the row was deleted.
                            detruitScheduleCE(ref myConnection, retstr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error);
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

            return retstr;
        }

    }
}
