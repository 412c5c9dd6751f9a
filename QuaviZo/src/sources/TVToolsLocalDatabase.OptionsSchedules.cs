/*
 * Stores and reads per-company and per-user option rows, logs user sessions in a Journal table,
 * and works out which schedule applies to each day of a week. Most public methods first switch on
 * TVT.typeDB, hand off to a CE or SQL Server variant, and only run the inline OleDb (Access) code
 * when neither matches. The Access branches open their own connection for each call, while
 * trouveSchedule works on a connection its caller already opened, which lets chercheSemaine run
 * many lookups over one connection. Failures are caught, their message goes into the shared error
 * field, and timings are logged when TVT.traceDuration is set. Connect must run before
 * sauveUserOptions, because the BDDID it returns picks the Journal row that receives the exit
 * date.
 */
using System;
using System.Collections.Generic;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Checks a company name and password and returns the company's companyID as a string, or
        /// "0" when no row matches or the query fails. On a match with a non-empty user it also
        /// inserts a Journal row and returns that row's autonumber through BDDID. prot and
        /// codeServer are filled from the matched row.
        /// </summary>
        public string Connect(string myPassword, string myCompany, ref int BDDID, string user, ref string codeServer, ref int prot)
        {
            // Only the CE and SQL Server types return here; any other value of typeDB falls
            // through to the Access code below.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return ConnectCE(myPassword, myCompany, ref BDDID, user, ref codeServer, ref prot);
                case TVTACCESS.SQLSERVER: return ConnectSQL(myPassword, myCompany, ref BDDID, user, ref codeServer, ref prot, false);
            }            
            // ACCESS DATABASE
            prot = 0;
            // The shared error field is cleared first, so after the call a non-null error comes
            // from this attempt only.
            error = null;
            // "0" is the no-match result. The Journal test further down checks for it, and it is
            // returned unchanged when the lookup finds nothing.
            string companyID = "0";

            // BDDID stays 0 unless the Journal insert succeeds, so callers get 0 both for a failed
            // login and for a login without a user name.
            BDDID = 0;

            System.Data.OleDb.OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit of the tick count, so the start and
            // end stamps are never negative. Their difference is the elapsed time in milliseconds.
            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateDatabaseDefinition(ref myConnection);

                    // OleDb binds "?" placeholders by position and ignores parameter names, so the
                    // two Parameters.Add calls must stay in the order name, then password.
                    string strSQL = "SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    // A null company or password is sent as an empty string, so the query compares
                    // against "" instead of NULL.
                    myCommand.Parameters.Add("@name", System.Data.OleDb.OleDbType.VarWChar, 255).Value = myCompany ?? "";
                    myCommand.Parameters.Add("@password", System.Data.OleDb.OleDbType.VarWChar, 255).Value = myPassword ?? "";
                    myCommand.Connection = myConnection;
                    
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        // The key1 column is read first and parsed into prot. If myIntParse
                        // throws, the exception is swallowed and prot keeps 0. The companyID
                        // variable is then overwritten with the real companyID column, so key1
                        // only ever reaches prot.
                        companyID = myReader["key1"].ToString();
                        try
                        {
                            prot = myIntParse(companyID);
                        }
                        catch { }
                        companyID = myReader["companyID"].ToString();
                        // codeServer is only written when a row matched. Otherwise the caller's
                        // value is left as it was.
                        codeServer = myReader["key"].ToString();
                        if (codeServer == null) codeServer = "";
                    }
                    // The reader is closed before the Journal insert because an OleDb connection
                    // can only have one open data reader at a time.
                    myReader.Close();
                    myReader.Dispose();

                    // and insert connexion in Journal
                    if (companyID != "0" && user != "" && user != null)
                    {
                        // Access date literals are written between # delimiters. The format uses
                        // local time and a 24-hour clock, for example #2000-01-31 14:05:09#.
                        string curDateConnexion = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        strSQL = "INSERT INTO Journal([user],[connexionDate]) VALUES (";
                        strSQL += "?,";
                        strSQL += "#" + curDateConnexion + "#);";
                        myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                        if (user == null)
                            myCommand.Parameters.Add("@user", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else
                            myCommand.Parameters.Add("@user", System.Data.OleDb.OleDbType.Char, 255).Value = user;
                        
                        myCommand.Connection = myConnection;
                        // The insert and the identity query below run on the same open connection.
                        // Access returns @@Identity per connection, so a fresh connection would
                        // not see this insert's number.
                        myCommand.ExecuteNonQuery();
                        // Finding the number that has just been inserted (Access V8.0 = ADO v2.7)
                        string query1 = "Select @@Identity";
                        myCommand.CommandText = query1;
                        // The new Journal autonumber becomes BDDID. sauveUserOptions later uses it
                        // in "WHERE IDMachine = BDDID" to stamp the exit date.
                        BDDID = (Int32)myCommand.ExecuteScalar();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // companyID keeps whatever value it had reached when the exception was thrown. A
                // failure in the Journal step therefore still returns the matched company, with
                // error set and BDDID 0.
                if (ex.Message != null) TVT.AjouteDebug("Connect error:" + ex.Message);

                error = ex.Message;
            }
            finally
            {
                // The connection is closed only when it is still open. It is disposed in every
                // case where it was created.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The duration is logged only when tracing is on. It covers the whole Access path,
            // including the open, the lookup and the Journal insert.
            if (TVT.traceDuration)
            {
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("Connect: duration of SQL: " + dateSQL.ToString() + "ms");

            }

            
            return companyID;
        }

        /// <summary>
        /// Creates the mainOptions row for company_ID and fills it with options copied from
        /// masterCompany_ID, or with a fresh TVTOptionsEVW when the master id is 0. It then returns
        /// the options as read back from storage.
        /// </summary>
        public TVTOptionsEVW CreateOptions(int company_ID, int masterCompany_ID)
        {
            switch (TVT.typeDB)
            {
                // The CE and SQL Server variants handle the whole job, including the copy from the
                // master company.
                case TVTACCESS.CE: return CreateOptionsCE(company_ID, masterCompany_ID);
                case TVTACCESS.SQLSERVER: return CreateOptionsSQL(company_ID, masterCompany_ID);
            }
            // ACCESS DATABASE
            TVTOptionsEVW tvto = null;

            System.Data.OleDb.OleDbConnection myConnection = null;

            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;
            
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Inserts a bare row that sets only company_ID, so every other column starts
                    // at the table's defaults until sauveOptions overwrites them.
                    string strSQL = "INSERT INTO mainOptions([company_ID]) VALUES (";

                    strSQL = strSQL + "'" + company_ID.ToString() + "');";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception ex)
            {
                // An insert failure is only recorded. The method still goes on to the save step,
                // and sauveOptions inserts the row itself if it cannot find it.
                error = ex.Message;
                TVT.AjouteDebug(error.ToString());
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
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("CreateOptions: duration of SQL: " + dateSQL.ToString() + "ms");

            }

            // With a non-zero master id, the master's stored options are loaded and written under
            // the new company id, so the two companies start with identical values.
            if (masterCompany_ID != 0)
            {
                // On sauvegarde les options du masterCompany trouvé dans Ini dans les options de cette compagnie
                tvto = chargeOptions(masterCompany_ID,false);
                sauveOptions(tvto, company_ID);
            }
            else
            {
                tvto = new TVTOptionsEVW();  // on crée un nouvel objet d'autant qu'il n'y a pas de masterCompany
                                             // donc pas d'options sur le masterCompany dans Ini
                                             // on sauvegarde les valeurs par défaut
                sauveOptions(tvto, company_ID);
            }


            // The options are reloaded instead of returning the object just saved, so the caller
            // sees the stored values, including the bufSX[11] default that chargeOptions fills in.
            // The result is null if the row cannot be read.
            tvto = chargeOptions(company_ID, false);

            return tvto;
        }

        /// <summary>
        /// Loads the mainOptions row for company_ID into a new TVTOptionsEVW and returns null when
        /// there is no such row. The special flag is only passed on to the SQL Server variant.
        /// </summary>
        public TVTOptionsEVW chargeOptions(int company_ID, bool special)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return chargeOptionsCE(company_ID);
                case TVTACCESS.SQLSERVER: return chargeOptionsSQL(company_ID, special);
            }
            // ACCESS DATABASE
            TVTOptionsEVW tvto = null;
            
            // error is cleared so that a null result with error still null means "no row" rather
            // than "query failed".
            error = null;
            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;
            System.Data.OleDb.OleDbConnection myConnection = null;
            try
            {
                // Reads use myConnectionStringRead, while the saving methods use
                // myConnectionString.
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is an int, so the text written into the SQL can only be a number.
                    string strSQL = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;

                    // With CloseConnection, closing the reader also closes the connection. The
                    // finally block checks State before closing for that reason.
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (myReader.Read())
                    {
                        // The object exists only when a row was read, so "no row" and "query threw
                        // before this point" both return null.
                        tvto = new TVTOptionsEVW();
                        
                        // The OleDb indexer returns DBNull.Value for a NULL column, and its
                        // ToString is empty, so NULL text columns load as "".
                        if (myReader["tvtoolsLocalDir"] != null)
                        {
                            tvto.tvtoolsLocalDir = myReader["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            tvto.tvtoolsLocalDir = null;
                        }

                        // Column names are numbered from 1 while the arrays are indexed from 0.
                        // For example, fieldNum 0 reads bufSX1 and bufVX1, and fieldNum 4 reads
                        // bufSX5 and bufVX5. A column missing for some index up to optionsNumber
                        // throws, and the outer catch handles it.
                        for (int fieldNum = 0; fieldNum < tvto.optionsNumber; fieldNum++)
                        {
                            string field = "bufSX" + (fieldNum + 1).ToString();
                            if (myReader[field] != null)
                            {
                                tvto.bufSX[fieldNum] = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufSX[fieldNum] = null;
                            }
                            field = "bufVX" + (fieldNum + 1).ToString();
                            if (myReader[field] != null)
                            {
                                string s = myReader[field].ToString();
                                // The numeric options are read as text and converted with
                                // myIntParse.
                                tvto.bufVX[fieldNum] = myIntParse(s);
                            }
                            else
                            {
                                tvto.bufVX[fieldNum] = 0;
                            }
                        }
                        // When slot 11 is empty but slot 10 holds a path, slot 11 is derived from
                        // it. For example, "D:/tv" in bufSX[10] gives "D:/tv/videos" in bufSX[11].
                        // A stored non-empty slot 11 is never replaced.
                        if (tvto.bufSX[11] == null || tvto.bufSX[11] == "")
                        {   // compatibility with previous use
                            if (tvto.bufSX[10] != null && tvto.bufSX[10] != "")
                            {
                                tvto.bufSX[11] = tvto.bufSX[10] + "/videos";
                            }
                        }
                        // If the bufMemo1 or bufMemo2 column is missing, the indexer throws and
                        // the exception is swallowed here. The memos then keep the values the new
                        // object started with, and the rest of the row still loads.
                        try
                        {
                            // we add here the bufMemo1 and bufMemo2 which were not in v1.0)
                            string field = "bufMemo1";

                            if (myReader[field] != null)
                            {
                                tvto.bufMemo1 = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            }
                            field = "bufMemo2";
                            if (myReader[field] != null)
                            {
                                tvto.bufMemo2 = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            }

                        }
                        catch { }

                        // ok is set to 1 only on this path, when a row was read; the other paths
                        // leave it unchanged.
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exception thrown after the object was created, for example in the bufSX loop,
                // leaves tvto partly filled. That object is still returned, with error set.
                error = ex.Message;
                TVT.AjouteDebug(error.ToString());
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
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("chargeOptions: duration of SQL: " + dateSQL.ToString() + "ms");

            }

            return tvto;
        }

        /// <summary>
        /// Only the SQL Server type stores admin credentials. For CE, Access and any other type,
        /// the call returns without doing anything.
        /// </summary>
        public void sauveAdminCredentials(string user, string password, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.SQLSERVER: sauveAdminCredentialsSQL(user, password, company_ID); return;
                default:
                    break;
            }
            
        }
        /// <summary>
        /// Writes every option of tvto into the mainOptions row of company_ID, inserting a bare row
        /// first when none exists. The CE and SQL Server types are handed off entirely.
        /// </summary>
        public void sauveOptions(TVTOptionsEVW tvto, int company_ID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: sauveOptionsCE(tvto, company_ID); return;
                case TVTACCESS.SQLSERVER: sauveOptionsSQL(tvto, company_ID); return;
            }
            // ACCESS DATABASE
            error = null;
            System.Data.OleDb.OleDbConnection myConnection = null;

            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;

            try
            {
                // Saving uses the writable connection string, because this path can insert as well
                // as update.
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;

                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    // The reader is only used to test whether the row exists. Its columns are
                    // never read.
                    if (myReader.Read())
                    {
                        // ok on a trouvé... mise à jour de la ligne
                    }
                    else
                    {
                        // on ne trouve pas les options... on recrée l'enregistrement
                        TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        // The reader has to be closed before the INSERT can run on the same
                        // connection.
                        myReader.Close();
                        strSQL = "INSERT INTO mainOptions([company_ID]) VALUES (";

                        strSQL = strSQL + "'" + company_ID.ToString() + "');";
                        myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();

                        myCommand.Dispose();
                    }


                    myReader.Close();
                    myReader.Dispose();


                    // Only tvtoolsLocalDir, the bufSX strings and the two memos are sent as "?"
                    // parameters. The bufVX integers are written straight into the SQL text as
                    // quoted numbers.
                    strSQL = "UPDATE mainOptions SET ";
                    strSQL += "tvtoolsLocalDir=?,";
                    // For example, with optionsNumber 2 the SET list is tvtoolsLocalDir=?,
                    // [bufVX1]='..', [bufVX2]='..', [bufSX1]=?, [bufSX2]=?, [bufMemo1]=?,
                    // [bufMemo2]=?. The placeholders then run tvtoolsLocalDir, bufSX1, bufSX2,
                    // bufMemo1, bufMemo2.
                    for (int cptStr = 0; cptStr < tvto.optionsNumber; cptStr++)
                    {
                        strSQL = strSQL + " mainOptions.[bufVX" + (cptStr + 1).ToString() + "]='" + tvto.bufVX[cptStr].ToString() + "',";
                    }
                    for (int cptStr = 0; cptStr < tvto.optionsNumber; cptStr++)
                    {
                        strSQL = strSQL + " mainOptions.[bufSX" + (cptStr + 1).ToString() + "]=?,";
                    }
                    strSQL = strSQL + " mainOptions.[bufMemo1]=?,mainOptions.[bufMemo2]=? WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    // Parameters are added in the exact order of the "?" marks above:
                    // tvtoolsLocalDir, then bufSX1 to bufSXn, then the two memos. OleDb matches
                    // them by position only.
                    myCommand.Parameters.Add("@tvtoolsLocalDir", System.Data.OleDb.OleDbType.Char, 50).Value = tvto.tvtoolsLocalDir;

                    for (int cptStr = 0; cptStr < tvto.optionsNumber; cptStr++)
                    {
                        string ff = "@bufSX" + (cptStr + 1).ToString();
                        // A null option string is stored as an empty string.
                        if (tvto.bufSX[cptStr] == null)
                            myCommand.Parameters.Add(ff, System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else
                            myCommand.Parameters.Add(ff, System.Data.OleDb.OleDbType.Char, 255).Value = tvto.bufSX[cptStr];
                    }
                    // An empty or null memo is sent as "" with size 255. Otherwise the size is
                    // (length + 1) * 2, so a 100-character memo is declared with size 202.
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = tvto.bufMemo1.Length;
                        len++;
                        myCommand.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, len * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = tvto.bufMemo2.Length;
                        len++;
                        myCommand.Parameters.Add("@bufMemo2", System.Data.OleDb.OleDbType.Char, len * 2).Value = tvto.bufMemo2;
                    }

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the open through the update, is recorded in error. The row may
                // already have been inserted by then.
                error = ex.Message;
                TVT.AjouteDebug(error.ToString());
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
            // Logs the elapsed time of the whole save when tracing is on, using the same
            // masked-tick arithmetic as Connect.
            if (TVT.traceDuration)
            {
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + dateSQL.ToString() + "ms");

            }
        }

        /// <summary>
        /// Loads the usersOptions row for userNum in the same way chargeOptions loads a company
        /// row, with the same column mapping and handling of missing memo columns. There is no
        /// tvtoolsLocalDir field and no bufSX[11] default. Returns null when there is no row.
        /// </summary>
        public TVTUserOptions chargeUserOptions(int userNum)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return chargeUserOptionsCE(userNum);
                case TVTACCESS.SQLSERVER: return chargeUserOptionsSQL(userNum);
            }
            // ACCESS DATABASE
            TVTUserOptions tvto = null;

           error = null;
            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;
            System.Data.OleDb.OleDbConnection myConnection = null;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // userNum is an int, so only a number reaches the SQL text.
                    string strSQL = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;

                    // Closing this reader also closes the connection, which is why the finally
                    // block tests State first.
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (myReader.Read())
                    {
                        // The object is created only when a row exists. A missing user gives null
                        // and leaves error null.
                        tvto = new TVTUserOptions();
                        for (int fieldNum = 0; fieldNum < tvto.optionsNumber; fieldNum++)
                        {
                            string field = "bufSX" + (fieldNum + 1).ToString();
                            if (myReader[field] != null)
                            {
                                tvto.bufSX[fieldNum] = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufSX[fieldNum] = null;
                            }
                            field = "bufVX" + (fieldNum + 1).ToString();
                            if (myReader[field] != null)
                            {
                                string s = myReader[field].ToString();
                                // As for company options, bufVX values are stored as text and
                                // converted with myIntParse.
                                tvto.bufVX[fieldNum] = myIntParse(s);
                            }
                            else
                            {
                                tvto.bufVX[fieldNum] = 0;
                            }
                        }
                        // A missing bufMemo1 or bufMemo2 column throws here and is swallowed, so a
                        // table without the memo columns still loads the other options.
                        try
                        {
                            // we add here the bufMemo1 and bufMemo2 which were not in v1.0)
                            string field = "bufMemo1";

                            if (myReader[field] != null)
                            {
                                tvto.bufMemo1 = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            }
                            field = "bufMemo2";
                            if (myReader[field] != null)
                            {
                                tvto.bufMemo2 = myReader[field].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            }

                        }
                        catch { }

                        // ok becomes 1 only when a user row was found.
                        ok = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A throw after tvto was created leaves a partly filled object, which is returned
                // together with the error message.
                error = ex.Message;
                TVT.AjouteDebug(error.ToString());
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
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + dateSQL.ToString() + "ms");

            }

            return tvto;
        }
        /// <summary>
        /// Saves tvto into the usersOptions row of userNum, creating the row if needed. It then
        /// writes the current time as exitDate into the Journal row whose IDMachine equals BDDID,
        /// the value Connect returned at login.
        /// </summary>
        public void sauveUserOptions(TVTUserOptions tvto, int userNum, int BDDID)
        {
            switch (TVT.typeDB)
            {
                // This switch uses break, and the Access code lives in the default branch, so the
                // CE and SQL Server types skip it.
                case TVTACCESS.CE: sauveUserOptionsCE(tvto, userNum, BDDID); break;
                case TVTACCESS.SQLSERVER: sauveUserOptionsSQL(tvto, userNum, BDDID); break;
                default:
                    // ACCESS DATABASE
                    error = null;
                    Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;

                    System.Data.OleDb.OleDbConnection myConnection = null;
                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            string strSQL = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";

                            System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                            myCommand.Connection = myConnection;

                            System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                            // oldUser records whether the row exists, so the reader can be closed
                            // before any INSERT or UPDATE runs on the connection.
                            int oldUser = 0;
                            if (myReader.Read())
                            {
                                oldUser = 1;
                                // ok on a trouvé... mise à jour de la ligne
                            }
                            myReader.Close();
                            myReader.Dispose();

                            if (oldUser == 0)
                            {
                                // on ne trouve pas les options... on recrée l'enregistrement
                                strSQL = "INSERT INTO usersOptions([userNum]) VALUES (";

                                // The inserted row sets only userNum. The UPDATE below fills in
                                // the rest.
                                strSQL = strSQL + "'" + userNum.ToString() + "');";
                                myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                                myCommand.Connection = myConnection;

                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
                            }


                            // bufSX and bufVX alternate in the SET list, but the bufVX values are
                            // inline literals, so the "?" marks still run bufSX1 to bufSXn, then
                            // bufMemo1 and bufMemo2, matching the order the parameters are added.
                            strSQL = "UPDATE usersOptions SET";

                            for (int cptStr = 0; cptStr < tvto.optionsNumber; cptStr++)
                            {
                                strSQL = strSQL + " usersOptions.[bufSX" + (cptStr + 1).ToString() + "]=?,";
                                strSQL = strSQL + " usersOptions.[bufVX" + (cptStr + 1).ToString() + "]='" + tvto.bufVX[cptStr].ToString() + "',";
                            }
                            strSQL = strSQL + " usersOptions.[bufMemo1]=?,usersOptions.[bufMemo2]=? WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                            myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                            // Parameter order must follow the "?" order exactly, because OleDb
                            // ignores the names. Null strings are stored as "".
                            for (int cptStr = 0; cptStr < tvto.optionsNumber; cptStr++)
                            {
                                string ff = "@bufSX" + (cptStr + 1).ToString();
                                if (tvto.bufSX[cptStr] == null)
                                    myCommand.Parameters.Add(ff, System.Data.OleDb.OleDbType.Char, 255).Value = "";
                                else
                                    myCommand.Parameters.Add(ff, System.Data.OleDb.OleDbType.Char, 255).Value = tvto.bufSX[cptStr];
                            }
                            if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                            {
                                myCommand.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                // The memo size is worked out as in sauveOptions. For example, a
                                // 10-character memo gets size 22, and an empty one gets "" with
                                // size 255.
                                int len = tvto.bufMemo1.Length;
                                len++;
                                myCommand.Parameters.Add("@bufMemo1", System.Data.OleDb.OleDbType.Char, len * 2).Value = tvto.bufMemo1;
                            }
                            if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                            {
                                myCommand.Parameters.Add("@bufMemo2", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                            }
                            else
                            {
                                int len = tvto.bufMemo2.Length;
                                len++;
                                myCommand.Parameters.Add("@bufMemo2", System.Data.OleDb.OleDbType.Char, len * 2).Value = tvto.bufMemo2;
                            }

                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            myCommand.Dispose();

                            // Update the Connection Journal
                            string curDateExit = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            // The exit time uses the same #yyyy-MM-dd HH:mm:ss# Access literal as
                            // the connection time written by Connect.
                            strSQL = "UPDATE Journal SET";
                            strSQL = strSQL + " Journal.[exitDate]=#" + curDateExit + "#";
                            // With a BDDID of 0, as Connect returns when it wrote no Journal row,
                            // this update only touches a row whose IDMachine is 0.
                            strSQL = strSQL + " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
                            myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The option update and the Journal update share one try block, so a
                        // failure in the first skips the second.
                        error = ex.Message;
                        TVT.AjouteDebug(error.ToString());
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
                        Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                        Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                        TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + dateSQL.ToString() + "ms");

                    }

                    break;
            }
        }

        /// <summary>
        /// Builds a list of schedules, one entry per day, for levelID. Mode 0 walks real dates from
        /// debutJournee. Mode 1 repeats the "Never" schedule dayNumber times. Mode 2 walks the
        /// weekday template dates of February 1900. Days with no schedule hold null.
        /// </summary>
        public List<Schedule> chercheSemaine(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return chercheSemaineCE(debutJournee, levelID, dayNumber, mode);
                case TVTACCESS.SQLSERVER: return chercheSemaineSQL(debutJournee, levelID, dayNumber, mode);
            }
            // In modes 0 and 2, index i of the list is day i of the span. Any mode other than 0, 1
            // or 2 returns an empty list.
            List<Schedule> scdSemaine = new List<Schedule>(); // scd semaine

            System.Data.OleDb.OleDbConnection myConnection = null;
            Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;
            try
            {
                // One read connection is shared by every trouveSchedule and
                // readAllSElementOfSchedule call in the loop, and it is closed once in finally.
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    switch (mode)
                    {
                        case 0: for (int cpt = 0; cpt < dayNumber; cpt++)  // search the days
                                {
                                    // The day is advanced by whole days of ticks, so
                                    // debutJournee's time of day carries into every curDate. For
                                    // example, cpt 2 gives debutJournee plus 48 hours.
                                    long t = debutJournee.Ticks;
                                    t += cpt * TimeSpan.TicksPerDay;

                                    DateTime curDate = new DateTime(t);

                                    // DayOfWeek counts Sunday as 0. The remap makes Monday 0 and
                                    // Sunday 6, so Sunday (0) becomes 6 and Wednesday (3) becomes
                                    // 2.
                                    int jourCourant = (int)curDate.DayOfWeek;

                                    if (jourCourant == 0) jourCourant = 6;
                                    else jourCourant = jourCourant - 1;

                                    // trouveSchedule turns this index into the weekday schedule
                                    // type 2 + index, so Monday looks up type 2 and Sunday type 8.
                                    Schedule scBuf = trouveSchedule(ref myConnection, curDate, jourCourant, levelID);

                                    if (scBuf != null)
                                    {
                                        // verification si déjà trouvé avec toutes les STypeFound à 1... recopie de ce schedule au lieu de retaper sur le serveur
                                        int foundCompteurS = 0;
                                        // Earlier entries are searched in order, and the search
                                        // stops at the first one with the same CompteurS. That
                                        // first entry is the one whose elements were read from the
                                        // database.
                                        if (scdSemaine.Count > 0)
                                        {
                                            for (int jj = 0; jj < scdSemaine.Count; jj++)
                                            {
                                                if (scdSemaine[jj] != null && scBuf.CompteurS == scdSemaine[jj].CompteurS)
                                                {    // found
                                                    // STypeTrouve 4 means "same as another day".
                                                    // TrouveCompteurS then holds that day's list index,
                                                    // not a schedule number, so the elements are taken
                                                    // from scdSemaine[jj].
                                                    scBuf.STypeTrouve = 4;
                                                    // reference the other schedule to get all the SElements
                                                    scBuf.TrouveCompteurS = jj;
                                                    foundCompteurS = 1;
                                                    break;
                                                }
                                            }
                                        }

                                        if (foundCompteurS == 0)
                                        {   // on lit tous les SElements de ce schedule
                                            // Elements are read only for the first day that uses a
                                            // schedule. Later days sharing the CompteurS reuse it
                                            // through the list index.
                                            readAllSElementOfSchedule(ref myConnection, scBuf);
                                        }
                                        scdSemaine.Add(scBuf);
                                    }
                                    else
                                    { scdSemaine.Add(null); }
                                }
                                break;
                        // The "Never" schedule is stored on 1 January 1900. It is loaded once,
                        // with its elements, and the other days get copies.
                        case 1: //  Never en dayNumber fois le meme schedule
                            DateTime d0 = new DateTime(1900, 1, 1);
                            // Passing -2 skips the weekday-type step in trouveSchedule. Only the
                            // exact-date and type-1 searches run for the 1900-01-01 date.
                            Schedule scBuf0 = trouveSchedule(ref myConnection, d0, -2, levelID);
                            if (scBuf0 != null)
                            {
                                readAllSElementOfSchedule(ref myConnection, scBuf0);
                                scdSemaine.Add(scBuf0);

                                if (dayNumber > 1)
                                {
                                    for (int i = 1; i < dayNumber; i++)
                                    {
                                        // Each copy is marked STypeTrouve 4 with TrouveCompteurS
                                        // 0, pointing at the fully loaded first entry.
                                        Schedule copySchd = scBuf0.copySchedule();
                                        copySchd.STypeTrouve = 4;
                                        copySchd.TrouveCompteurS = 0;
                                        scdSemaine.Add(copySchd);
                                    }
                                }

                            }
                            else
                            {
                                // When nothing is found, one null is added before the loop, so
                                // even dayNumber 0 yields a list of one null. In the found case,
                                // dayNumber 0 likewise yields a single entry.
                                scdSemaine.Add(null);
                                for (int i = 1; i < dayNumber; i++) scdSemaine.Add(null);
                            }
                            break;

                        case 2: // démarre à lundi... termine au jour du jour.
                                // on calcule le jour initial (la date du 1er février 1900 est un lundi)
                            int initDay = 0;
                            // The weekday templates are stored on 1900-02-01 (Monday) through
                            // 1900-02-07 (Sunday). A debutJournee outside these seven dates starts
                            // at Monday, since initDay stays 0.
                            if (debutJournee == new DateTime(1900, 2, 1)) initDay = 0;
                            if (debutJournee == new DateTime(1900, 2, 2)) initDay = 1;
                            if (debutJournee == new DateTime(1900, 2, 3)) initDay = 2;
                            if (debutJournee == new DateTime(1900, 2, 4)) initDay = 3;
                            if (debutJournee == new DateTime(1900, 2, 5)) initDay = 4;
                            if (debutJournee == new DateTime(1900, 2, 6)) initDay = 5;
                            if (debutJournee == new DateTime(1900, 2, 7)) initDay = 6;

                            for (int cpt = 0; cpt < dayNumber; cpt++)  // search the days
                            {
                                // The modulo wraps past Sunday back to Monday. For example,
                                // debutJournee 1900-02-06 (initDay 5) with dayNumber 3 gives
                                // curDay 5, 6, 0, that is 6, 7 and 1 February 1900.
                                int curDay = (initDay + cpt) % 7;
                                DateTime curDate = new DateTime(1900, 2, curDay + 1);

                                // As in mode 1, -2 skips the weekday-type lookup, so each template
                                // date is matched by exact date or by the latest type-1 schedule.
                                Schedule scBuf = trouveSchedule(ref myConnection, curDate, -2, levelID);

                                if (scBuf != null)
                                {
                                    // verification si déjà trouvé avec toutes les STypeFound à 1... recopie de ce schedule au lieu de retaper sur le serveur
                                    int foundCompteurS = 0;
                                    if (scdSemaine.Count > 0)
                                    {
                                        for (int jj = 0; jj < scdSemaine.Count; jj++)
                                        {
                                            if (scdSemaine[jj] != null && scBuf.CompteurS == scdSemaine[jj].CompteurS)
                                            {    // found
                                                scBuf.STypeTrouve = 4;
                                                // reference the other schedule to get all the SElements
                                                scBuf.TrouveCompteurS = jj;
                                                foundCompteurS = 1;
                                                break;
                                            }
                                        }
                                    }

                                    if (foundCompteurS == 0)
                                    {   // on lit tous les SElements de ce schedule
                                        readAllSElementOfSchedule(ref myConnection, scBuf);
                                    }
                                    scdSemaine.Add(scBuf);
                                }
                                else
                                { scdSemaine.Add(null); }
                            }
                            break;
                    }


                }
            }

            catch (Exception ex)
            {
                // An exception stops the loop, so the returned list can be shorter than dayNumber.
                // Callers can tell from error.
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
                Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                TVT.AjouteDebug("chercheSemaine: duration of SQL: " + dateSQL.ToString() + "ms");

            }

            return scdSemaine;
        }

        /// <summary>
        /// Moves the schedule with CompteurS id onto the 1900 template date of today's weekday.
        /// chercheSemaine's mode 2 then picks it up for that day.
        /// </summary>
        public void modifieScheduleDemo(int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: modifieScheduleDemoCE(id); break;
                case TVTACCESS.SQLSERVER: modifieScheduleDemoSQL(id); break;
                default:            // ACCESS DATABASE

                    System.Data.OleDb.OleDbConnection myConnection = null;

                    Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // sdate mis à lundi 
                            string strSQL;
                            System.Data.OleDb.OleDbCommand myCommand;

                            DateTime curDate = DateTime.Now;
                            // DayOfWeek is read from the local clock. For example, on a Wednesday
                            // curDayNumber is 3, which gives 1900-02-03, and on a Sunday it
                            // becomes 7, which gives 1900-02-07.
                            int curDayNumber = (int)curDate.DayOfWeek;


                            if (curDayNumber == 0) curDayNumber = 7;  // Dimanche est à 0 dans CurrentTime... et à 6 dans ma semaine
                                                                      // lundi = 1, mardi = 2, mercredi=3, jeudi=4, vendredi=5, samedi=6, dimanche=7

                            curDate = new DateTime(1900, 2, curDayNumber);
                            // The date-only literal matches the #yyyy-MM-dd# form used by the
                            // schedule queries, so SDay compares as that day at midnight.
                            string curDateExit = curDate.ToString("yyyy-MM-dd");
                            strSQL = "UPDATE Schedules SET";
                            strSQL = strSQL + " Schedules.[SDay]=#" + curDateExit + "#";
                            // Only the SDay column changes. If no row has this CompteurS, the
                            // update affects nothing and raises no error.
                            strSQL = strSQL + " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                            myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded in error and logged with the method name. The
                        // schedule then keeps its old SDay.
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
                        Int32 TimeStamp_after = Environment.TickCount & Int32.MaxValue;
                        Int32 dateSQL = TimeStamp_after - TimeStamp_before;
                        TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + dateSQL.ToString() + "ms");

                    }

                    break;
            }
        }

        /// <summary>
        /// Maps a type code to a reference date and returns the CompteurS of a schedule on that
        /// date at levelID, or 0 if there is none. With mustDelete it also deletes the schedule it
        /// found.
        /// </summary>
        public int trouveSiScheduleExiste(int type, string curDate, int levelID, bool mustDelete)
        {
            // Type codes other than 1 and 10 to 16 keep this default, so they are treated as
            // "Never" (1900-01-01).
            DateTime d = new DateTime(1900, 1, 1);  // never = specific day is the 1 January 1900
            switch (type)
            {
                case 1: d = new DateTime(1900, 1, 1); break;  // Never
                // Codes 10 to 16 map Monday to Sunday onto 1 to 7 February 1900, the same template
                // dates that chercheSemaine mode 2 and modifieScheduleDemo use.
                case 10:
                    d = new DateTime(1900, 2, 1); break;  // Monday
                case 11:
                    d = new DateTime(1900, 2, 2); break;  // Tuesday
                case 12:
                    d = new DateTime(1900, 2, 3); break;  // Wednesday
                case 13:
                    d = new DateTime(1900, 2, 4); break;  // Thursday
                case 14:
                    d = new DateTime(1900, 2, 5); break;  // Friday
                case 15:
                    d = new DateTime(1900, 2, 6); break;  // Saturday
                case 16:
                    d = new DateTime(1900, 2, 7); break;  // Sunday
            }

            // The date is worked out before the dispatch because the CE and SQL Server variants
            // take the DateTime rather than the type code.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: return trouveSiScheduleExisteCE(d,levelID, mustDelete);
                case TVTACCESS.SQLSERVER: return trouveSiScheduleExisteSQL(d,levelID, mustDelete);
                default:
                    break;
            }


            int trouve = 0;

            System.Data.OleDb.OleDbConnection myConnection = null;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only the date and level are matched. If several schedules share them, TOP 1
                    // decides which CompteurS is reported and deleted.
                    string strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#" + d.ToString("yyyy-MM-dd") + "#) AND ((Schedules.SLevel)=" + levelID.ToString() + ") );";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        Schedule scBuf = readSchedule(myReader);
                        if (scBuf != null)
                        {
                            // A CompteurS of 0 cannot be told apart from "not found", because the
                            // delete and the caller both treat 0 as absent.
                            trouve = scBuf.CompteurS;
                        }
                    }

                    myReader.Close();
                    myReader.Dispose();

                    // The reader is already closed, so detruitSchedule can reuse the same open
                    // connection for the delete.
                    if (mustDelete == true && trouve != 0)
                        detruitSchedule(ref myConnection, trouve);
                }
            }
            catch (Exception ex)
            {
                // Errors here are only stored in error and not logged. The result is then 0, or
                // the id found before the failure.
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
            return trouve;
        }

        /// <summary>
        /// Picks the schedule for curDate at levelID in three steps: a schedule dated exactly
        /// curDate, then the latest weekday-type schedule for numeroJour, then the latest type-1
        /// schedule. The caller must pass an open connection and stays its owner; nothing here
        /// closes it.
        /// </summary>
        public Schedule trouveSchedule(ref System.Data.OleDb.OleDbConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            String strSQL;
            Schedule defaultSchedule = null;
            string curDateFormat;
            // ACCESS DATABASE
            try
            {
                // Dates are compared as Access #yyyy-MM-dd# literals, so only the day part of
                // curDate enters the SQL.
                curDateFormat = curDate.ToString("yyyy-MM-dd");

                // CONNECTION BD SCHEDULES : Find the corresponding day or earlier in Schedules table
                // The case of the schedule for each day : we look in the table schedules for the case sDay = d
                // another case: we look in the table schedules for the case bHebdo = 0  and sDay < d and we take the maximum sDay
                // the case of occasional schedule: we look in the table of schedules for the case bHebdo = 0, sday = d and sDValid > d

                if (defaultSchedule == null)
                {
                    // Step 1 looks for a schedule on exactly this date. Its STypeTrouve is left as
                    // readSchedule set it, unless the redirect below replaces the schedule.
                    strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=#" + curDateFormat + "#) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";

                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        defaultSchedule = readSchedule(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // A non-zero SDefaultSchedule turns the dated row into a pointer. The schedule
                    // it names is loaded instead, and the dated row's own number is kept.
                    if (defaultSchedule != null && defaultSchedule.SDefaultSchedule != 0)
                    {
                        int orgNum = defaultSchedule.CompteurS;

                        strSQL = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + defaultSchedule.SDefaultSchedule.ToString() + "));";
                        myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        if (myReader.Read())
                        {
                            defaultSchedule = readSchedule(myReader);
                            // STypeTrouve 1 with TrouveCompteurS set to the dated schedule's
                            // number. In chercheSemaine, STypeTrouve 4 uses the same field for a
                            // list index instead.
                            defaultSchedule.STypeTrouve = 1;  // schedule 'Always' was defined for this date
                            defaultSchedule.TrouveCompteurS = orgNum; // keep the number of the dated schedule as the actual schedule for we will take all the informations
                        }
                        else
                        {
                            // If the target is missing, the result is reset to null and the
                            // message stored. The weekday and type-1 searches below then still
                            // run.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + defaultSchedule.SDefaultSchedule.ToString();
                            defaultSchedule = null;
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }
                // takes the defaultSchedule for the number numeroJour
                // Type = 2 + numeroJour
                if (defaultSchedule == null && (numeroJour != -2)) // NumeroJour = -2 means for the Never tag (numeric for day column is 19000101)
                {
                    // numeroJour runs from Monday 0 to Sunday 6, so sType runs from 2 to 8. For
                    // example, a Thursday (3) searches SType 5.
                    int sType = 2 + numeroJour;
                    // SDay <= curDate with ORDER BY SDay DESC and TOP 1 picks the most recent
                    // schedule of that type that starts on or before the date.
                    strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#" + curDateFormat + "#) AND ((Schedules.SType)=" + sType.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";



                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        defaultSchedule = readSchedule(myReader);

                        if (defaultSchedule != null)
                        {
                            defaultSchedule.STypeTrouve = 2;  // schedule 'Monday/Tuesday/... was defined for this date

                            // An SDValid of 1 January 1901 means "no end date". Any other SDValid
                            // is an end date.
                            DateTime never = new DateTime(1901, 1, 1);
                            if (defaultSchedule.SDValid != never)
                            {
                                // The comparison uses the full DateTime, so SDValid equal to
                                // curDate keeps the schedule and anything earlier drops it. For
                                // example, SDValid 2000-03-01 with curDate 2000-03-02 gives null,
                                // and the type-1 step then runs.
                                if (defaultSchedule.SDValid < curDate)
                                {
                                    defaultSchedule = null;
                                }
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                // if no default schedule found, we take the last schedule of type 1 if it exists
                if (defaultSchedule == null)
                {
                    // Step 3 is the fallback to the latest type-1 schedule on or before the date.
                    // It also runs when step 2 found a weekday schedule whose SDValid had already
                    // passed.
                    strSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=#" + curDateFormat + "#) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";






                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        defaultSchedule = readSchedule(myReader);
                        if (defaultSchedule != null)
                        {
                            // STypeTrouve 3 marks a type-1 match. The same SDValid expiry test
                            // applies, so an expired type-1 schedule gives a null result.
                            defaultSchedule.STypeTrouve = 3; // Schedule 'Always'  was defined for this date
                            DateTime never = new DateTime(1901, 1, 1);
                            if (defaultSchedule.SDValid != never)
                            {
                                if (defaultSchedule.SDValid < curDate)
                                {
                                    defaultSchedule = null;
                                }
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Exceptions are recorded but not logged. The result is whatever defaultSchedule
                // held when the error occurred, which can be a schedule from an earlier step.
                error = ex.Message;
            }

            return defaultSchedule;
        }
        /// <summary>
        /// Writes level into the encoded column of the MediaItems row whose compteur matches, with
        /// the CE and SQL Server types handed off.
        /// </summary>
        public void updateMediaItemsEncoded(int compteur, int level)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE: updateMediaItemsEncodedCE(compteur, level); break;
                case TVTACCESS.SQLSERVER: updateMediaItemsEncodedSQL(compteur, level); break;
                default:
                    // ACCESS DATABASE
                    System.Data.OleDb.OleDbConnection myConnection = null;

                    Int32 TimeStamp_before = Environment.TickCount & Int32.MaxValue;

                    try
                    {
                        myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Both values are ints, so only numbers reach the SQL text. level is
                            // written as a quoted literal, like the bufVX options.
                            string strSQL = "UPDATE MediaItems SET MediaItems.[encoded]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";

                            System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(strSQL);


                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            myCommand.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike the other methods, a failure here is only passed to AjouteDebug,
                        // and the error field is not changed.
                        TVT.AjouteDebug("updateMediaItemsEncoded error: " + ex.Message);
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
                    break;
            }

        }

        public void resetThumbnails(string TVToolsDir, string VideosDir)
        {
        }
    }
}
