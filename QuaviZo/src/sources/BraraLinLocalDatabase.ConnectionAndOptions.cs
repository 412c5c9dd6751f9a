/*
 * Connects to a SQL Server database through System.Data.SqlClient to check that a database or
 * server can be found, log a company in with a Journal row, and load and save per-company
 * mainOptions rows and per-user usersOptions rows. Each instance method that reaches the database
 * opens its own SqlConnection, runs parameterized commands, and closes and disposes the connection
 * in a finally block, so no connection outlives a call. Inside their try blocks, failures are not
 * rethrown: the message goes to the shared error field and to AjouteDebugSQL. Load methods return
 * null when nothing was read. ConnectSQL hands back through BDDID the identity of the Journal row
 * it adds, and sauveUserOptionsSQL later uses that number to stamp the exit time.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.Sql;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        public  class DatabaseFileList
        {            
            public string DataName = "";
            public string LogName = "";
        }
                
         /// <summary>
         /// Asks the server for db_id of the name. SQL Server returns NULL for an unknown database,
         /// and ExecuteScalar hands that back as DBNull.Value, so the result is true only when the
         /// database exists.
         /// </summary>
         public static bool CheckDatabaseExists(string connectionString, string databaseName,ref string error)
        {

            // in this case just use your original connection string

            try
            {
                // error collects the markers P1 to P4 as each step passes, not the exception text.
                // If Open throws, error ends as P1, P2 and P3, and the method returns false.
                error = "P1\r\n";
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    error = error + "P2\r\n";
                    using (SqlCommand cmd = new SqlCommand("SELECT db_id(@databaseName)", cn))
                    {
                        // A size of -1 declares the parameter as nvarchar(max).
                        cmd.Parameters.Add("@databaseName", SqlDbType.NVarChar, -1).Value = databaseName == null ? (object)DBNull.Value : databaseName;
                        error = error + "P3\r\n";
                        cn.Open();
                        error = error + "P4\r\n";
                        return (cmd.ExecuteScalar() != DBNull.Value);
                    }
                }

            }
            catch
            {

            }


            // Reached only when the try block threw; the catch discards the exception.
            return false;

        }

        /// <summary>
        /// Enumerates SQL Server instances visible on the network. The result is true when the
        /// enumeration finds at least one instance, and false if it finds none or throws.
        /// </summary>
        public static bool CheckServerExists(string connectionString)
        {
            bool serverExist = false;
            try
            {
                //Create an instance of the DataSourceEnumerator class.
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;

                System.Data.DataTable table = instance.GetDataSources();

                if (table.Rows.Count > 0)
                {
                    serverExist = true;
                }
            }
            catch (Exception)
            {

            }

            return serverExist;
        }

        /// <summary>
        /// The instance methods below log their failures through here, which forwards the text
        /// unchanged to TELREVEX.AjouteDebug.
        /// </summary>
        public void AjouteDebugSQL(string mess)
         {
            TELREVEX.AjouteDebug(mess);
        }

        public string repairDatabaseSQL(bool mode)
        {
            return "repairDatabaseSQL: Database is OK";
        }



        /// <summary>
        /// Looks up the company whose Name and password both match, and on a hit records a login in
        /// Journal. Returns the companyID column as text, or "0" when no row matches. prot and
        /// BDDID are reset to 0 at the start, while codeServer is written only when a row matches.
        /// </summary>
        public string ConnectSQL(string myPassword, string myCompany, ref int BDDID,string user,ref string codeServer,ref int prot, bool force)
        {
            // error is a shared field; clearing it first lets the caller tell this call's failure
            // from an earlier one.
            error = null;

            prot = 0;

            string myCompanyID = "0";
            BDDID = 0;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();


                    string myQuery = "SELECT * FROM Companies WHERE ((Name=@myCompany) AND (password=@myPassword));";
                    SqlCommand comm = new SqlCommand(myQuery);
                    comm.Connection = conn;
                    // A null company or password is sent as an empty string rather than NULL, so
                    // it can still match a row that stores an empty value.
                    comm.Parameters.Add("@myCompany", SqlDbType.NVarChar, -1).Value = myCompany == null ? "" : myCompany;
                    comm.Parameters.Add("@myPassword", SqlDbType.NVarChar, -1).Value = myPassword == null ? "" : myPassword;

                    SqlDataReader reader = comm.ExecuteReader();


                    if (reader.Read())
                    {
                        // key1 only feeds prot, because myCompanyID is overwritten from the
                        // companyID column just after. If myIntParse throws, prot keeps its 0 and
                        // the login goes on.
                        myCompanyID = reader["key1"].ToString();
                        try
                        {
                            prot = myIntParse(myCompanyID);
                        }
                        catch
                        {

                        }

                        //added 3.29.0
                        myCompanyID = reader["companyID"].ToString();

                        codeServer = reader["key"].ToString();
                        if (codeServer == null) codeServer = "";

                    }

                    // The reader must be closed before the next command runs on this connection,
                    // since without MARS in the connection string a SqlConnection allows one open
                    // reader at a time.
                    reader.Close();
                    reader.Dispose();
                    comm.Dispose();

                    // Only a matched company gets a Journal row. With "0", BDDID stays 0, and that
                    // also happens if the companyID column itself holds 0.
                    if (myCompanyID != "0")
                    {
                        myQuery = "INSERT INTO Journal([user],[connexionDate]) VALUES (";
                       
                        myQuery += "@user,";
                        myQuery += "@maDate);";
                        comm = new SqlCommand(myQuery);

                        // Both branches store an empty string for a null user.
                        if (user == null) comm.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        else comm.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user == null ? "" : user;

                        // The login time comes from the client's local clock, not from the server.
                        comm.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                        comm.Connection = conn;
                        comm.ExecuteNonQuery();


                        // @@Identity is read on the same connection right after the insert, and
                        // the session's latest identity value becomes BDDID. sauveUserOptionsSQL
                        // later matches Journal.IDMachine against it to set exitDate.
                        string req = "Select @@Identity";
                        comm.CommandText = req;
                        BDDID = Convert.ToInt32(comm.ExecuteScalar());


                        comm.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                // An ID already read is still returned on failure. If the Journal insert throws
                // after a match, the caller gets the company ID with BDDID at 0 and error set.
                if (ex.Message != null) AjouteDebugSQL("Connect SQL error:" + ex.Message);
                error = ex.Message;

            }
            finally
            {
                // Close runs only while the connection is still open, then Dispose always runs.
                // The same pattern ends every method here, so the connection is released even
                // after an exception.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }


            return myCompanyID;
        }

     

        //AddedR48
        public string updateDatabaseDefinitionSQL()
        {
            // Opens a write connection and passes it to the updateDatabaseDefinitionSQL overload
            // with DoubleTest false. Returns the shared error field, which this method clears
            // first and sets from any exception.
            error = null;

          

            bool DoubleTest = false;

            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // conn is passed by ref, so the overload may replace it; the finally below
                    // closes whatever conn then refers to.
                    updateDatabaseDefinitionSQL(ref conn, DoubleTest );
              
                }
            }

            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebugSQL("Connect SQL error:" + ex.Message);
                error = ex.Message;

            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return error;
        }








        /// <summary>
        /// Inserts a mainOptions row for company_ID. It then fills that row with masterCompany_ID's
        /// options, or with a fresh TELREVEXOptionsEVW when the master is 0, and returns the
        /// options reloaded from the database. The copy and reload sit after the finally, outside
        /// the try, so they run even when the insert failed, and any exception they raise reaches
        /// the caller.
        /// </summary>
        public TELREVEXOptionsEVW CreateOptionsSQL( int company_ID, int masterCompany_ID )
        {
           

            SqlConnection conn = null;
            TELREVEXOptionsEVW tvto = null;
           

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    // Only company_ID is set here; the other columns get their values from the
                    // save step below.
                    string myQuery = "INSERT INTO mainOptions([company_ID]) VALUES (@company_ID);";

                    SqlCommand comm = new SqlCommand(myQuery);

                   
                    comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                  
                    comm.Connection = conn;
                    comm.ExecuteNonQuery();
                    comm.Dispose();



                }
            }

            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CreateOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }


            //Copie de Options...
            if (masterCompany_ID != 0)
            {
                tvto = chargeOptions( masterCompany_ID, false);
                sauveOptions(tvto, company_ID );//maj
            }
            else
            {
                tvto = new TELREVEXOptionsEVW();
                sauveOptions(tvto, company_ID );//maj
            }


            // Reloading returns what the database now holds instead of the object that was just
            // saved.
            tvto = chargeOptions( company_ID, false);


            return tvto;
        }



        /// <summary>
        /// Reads the company's mainOptions row into a new TELREVEXOptionsEVW. Returns null when no
        /// row exists or when the query fails before a row is read. When special is true, it first
        /// runs updateDatabaseDefinitionSQL on this same connection with its flag set to true.
        /// </summary>
        public TELREVEXOptionsEVW chargeOptionsSQL(int company_ID,bool special)
        {
            TELREVEXOptionsEVW tvto = null;
            error = null;

            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();

                    //8.60
                    if (special)
                    {
                        updateDatabaseDefinitionSQL(ref conn, true);//duplicates tests;
                    }

                    string myQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=@company_ID);";
                    SqlCommand comm = new SqlCommand(myQuery);
                    comm.Connection = conn;

                    comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                    // CloseConnection makes reader.Close also close conn, so the finally finds it
                    // closed and only disposes it.
                    SqlDataReader reader = comm.ExecuteReader(CommandBehavior.CloseConnection);

                    if (reader.Read())
                    {
                        tvto = new TELREVEXOptionsEVW();

                        // The indexer returns DBNull.Value, not null, for a NULL column, and
                        // DBNull's ToString is empty. A NULL column therefore loads as an empty
                        // string.
                        if (reader["tvtoolsLocalDir"] != null)
                        {
                            tvto.tvtoolsLocalDir = reader["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            tvto.tvtoolsLocalDir = null;
                        }


                        int c = 0;

                        // Column names are 1-based and the arrays 0-based: with optionsNumber 12,
                        // c runs 0 to 11 and reads bufSX1 to bufSX12. A missing column throws to
                        // the outer catch, and the partly filled tvto is still returned with error
                        // set.
                        for (c = 0; c < tvto.optionsNumber; c++)
                        {
                            string bufSXstr = "bufSX" + (c + 1).ToString();
                            if (reader[bufSXstr] != null)
                            {
                                tvto.bufSX[c] = reader[bufSXstr].ToString();
                            }
                            else
                            {
                                tvto.bufSX[c] = null;
                            }

                            bufSXstr = "bufVX" + (c + 1).ToString();
                            if (reader[bufSXstr] != null)
                            {
                                string str = reader[bufSXstr].ToString();
                                tvto.bufVX[c] = myIntParse(str);



                            }
                            else
                            {
                                tvto.bufVX[c] = 0;
                            }

                        }

                        //added R58 change TV music
                        if (tvto.bufSX[11] == null || tvto.bufSX[11] == "")
                        {
                            // When the twelfth string is empty but the eleventh is set, the
                            // twelfth is derived from it, so an eleventh value of media becomes
                            // media/videos. Index 11 must exist in bufSX for this step.
                            if (tvto.bufSX[10] != null && tvto.bufSX[10] != "")
                            {

                                tvto.bufSX[11] = tvto.bufSX[10] + "/videos";


                            }

                        }



                        // The memo columns are read inside their own try, so a table without them
                        // still loads. The memos then keep whatever the new object set them to.
                        try
                        {

                            string bufSXstr = "bufMemo1";
                            if (reader[bufSXstr] != null)
                            {
                                    tvto.bufMemo1 = reader[bufSXstr].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = null;
                            }

                            bufSXstr = "bufMemo2";
                            if (reader[bufSXstr] != null)
                            {
                                tvto.bufMemo2 = reader[bufSXstr].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = null;
                            }
                        }
                        catch
                        {

                        }

                    

                        // ok is a shared field, set to 1 only once a row has been found and read.
                        ok = 1;



                    }

                    reader.Close();
                    reader.Dispose();
                    comm.Dispose();

               }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("chargeOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return tvto;
        }



        /// <summary>
        /// Writes user into bufSX1 and password into bufSX2 of the company's mainOptions row;
        /// sauveOptionsSQL leaves these two columns out. An empty password updates only bufSX1 and
        /// keeps the stored one. A null password is not empty, so it stores an empty string. With
        /// no row for the company, the UPDATE changes nothing and raises no error.
        /// </summary>
        public void sauveAdminCredentialsSQL(string user,string password, int company_ID)
        {
            error = null;
            SqlConnection conn = null;

            AjouteDebugSQL("sauveAdminCredentialsSQL user=" + user );
          
            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    string myQuery;
                    SqlCommand comm;

                    if (password != "")
                    {
                        myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1,mainOptions.[bufSX2]=@bufSX2 WHERE ((mainOptions.company_ID)=@company_ID);";

                        AjouteDebugSQL("sauveAdminCredentialsSQL myQuery=" + myQuery);

                        comm = new SqlCommand(myQuery);
                        comm.Connection = conn;

                       

                        comm.Parameters.Add("@bufSX1", SqlDbType.NVarChar, -1).Value = user == null ? "" : user;
                        comm.Parameters.Add("@bufSX2", SqlDbType.NVarChar, -1).Value = password == null ? "" : password;
                        comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                       
                    }
                    else
                    {
                        myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1 WHERE ((mainOptions.company_ID)=@company_ID);";

                        AjouteDebugSQL("sauveAdminCredentialsSQL1 myQuery=" + myQuery);

                        comm = new SqlCommand(myQuery);
                        comm.Connection = conn;

                       

                        comm.Parameters.Add("@bufSX1", SqlDbType.NVarChar, -1).Value = user == null ? "" : user;

                    

                        comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                       

                    }

                    comm.Connection = conn;
                    comm.ExecuteNonQuery();
                    comm.Dispose();


                  
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("sauveAdminCredentialsSQL error=" + error.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

        }


            



            /// <summary>
            /// Saves every option of tvto except bufSX1 and bufSX2 into the company's mainOptions
            /// row. If the SELECT finds no row, one is inserted first so the UPDATE has a row to
            /// change.
            /// </summary>
            public void sauveOptionsSQL(TELREVEXOptionsEVW tvto, int company_ID)
        {
            error = null;
                       
           int j;
           
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    //2.93.4 fix if mainOptions row not created for this company
                    //Test if rows doit echist

                    string myQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=@company_ID);";
                    SqlCommand comm = new SqlCommand(myQuery);

                    comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                    comm.Connection = conn;

                    bool creer = false;

                    SqlDataReader reader = comm.ExecuteReader();


                    if (reader.Read())
                    {
                        //ok existe

                    }
                    else creer = true;

                    reader.Close();
                    reader.Dispose();
                    comm.Dispose();

                    if (creer)
                    {
                        AjouteDebugSQL("cannot find Options in mainOptions Table. ReCreate Options for this company");

                        myQuery = "INSERT INTO mainOptions([company_ID]) VALUES (@company_ID);";

                        comm = new SqlCommand(myQuery);

                        comm.Connection = conn;


                        comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                        comm.ExecuteNonQuery();
                        comm.Dispose();

                    }



                    // The SET list is built in step with the parameters added below, and every
                    // name in the text needs a matching parameter. Each fragment ends with a
                    // comma, which works because the memo pair always closes the list. With
                    // optionsNumber 3, the text covers tvtoolsLocalDir, bufVX1 to bufVX3, bufSX3
                    // alone, then the memos.
                    myQuery = "UPDATE mainOptions SET ";
                    myQuery += "tvtoolsLocalDir=@tvtoolsLocalDir,";

                    for (j = 0; j < tvto.optionsNumber; j++)
                    {
                        myQuery = myQuery + " [bufVX" + (j + 1).ToString() + "]=@bufVX" + (j + 1).ToString() + ",";
                    }

                    // j starts at 2, so bufSX1 and bufSX2 are left to sauveAdminCredentialsSQL.
                    for (j = 2; j < tvto.optionsNumber; j++)
                    {
                        myQuery = myQuery + " [bufSX" + (j + 1).ToString() + "]=@bufSX" + (j + 1).ToString() + ",";
                       
                    }

                    myQuery += " [bufMemo1]=@bufMemo1,[bufMemo2]=@bufMemo2 WHERE ((mainOptions.company_ID)=@company_ID);";

                    comm = new SqlCommand(myQuery);

                    // Null strings are stored as empty strings, so a later chargeOptionsSQL gives
                    // back empty text, not null.
                    comm.Parameters.Add("@tvtoolsLocalDir", SqlDbType.NVarChar, -1).Value = tvto.tvtoolsLocalDir == null ? "" : tvto.tvtoolsLocalDir;

                    comm.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;

                    for (j = 0; j < tvto.optionsNumber; j++)
                    {
                        string fl = "@bufVX" + (j + 1).ToString();
                        comm.Parameters.Add(fl, SqlDbType.Int).Value = tvto.bufVX[j];
                    }


                    for (j = 2; j < tvto.optionsNumber; j++)
                    {
                        string fl = "@bufSX" + (j + 1).ToString();
                        comm.Parameters.Add(fl, SqlDbType.NVarChar,-1).Value = tvto.bufSX[j] == null ? "" : tvto.bufSX[j];

                    }


                    comm.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, -1).Value = tvto.bufMemo1 == null ? "" : tvto.bufMemo1;

                    comm.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, -1).Value = tvto.bufMemo2 == null ? "" : tvto.bufMemo2;

                    comm.Connection = conn;
                    comm.ExecuteNonQuery();
                    comm.Dispose();

                   

                    
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("sauveOptionsCE error=" + error.ToString());
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }


          

           

        }

        /// <summary>
        /// Loads the usersOptions row for userNum into a new TELREVEXUserOptions, returning null
        /// when no row exists. It has no tvtoolsLocalDir and derives no twelfth entry. Each bufSX
        /// column is read separately, so a bad string column does not end the load.
        /// </summary>
        public TELREVEXUserOptions chargeUserOptionsSQL(int userNum)
        {
            TELREVEXUserOptions tvto = null;
            error = null;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();


                 

                    string myQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=@userNum);";
                    SqlCommand comm = new SqlCommand(myQuery);

                    comm.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;

                    comm.Connection = conn;
                   
                    SqlDataReader reader = comm.ExecuteReader(CommandBehavior.CloseConnection);

                    if (reader.Read())
                    {
                        tvto = new TELREVEXUserOptions();

                        int j = 0;


                        for (j = 0; j < tvto.optionsNumber; j++)
                        {
                            string bufSXstr = "bufSX" + (j + 1).ToString();
                            // A missing or unreadable bufSX column leaves an empty string and the
                            // loop moves on. A missing bufVX column still throws to the outer
                            // catch.
                            try
                            {
                                if (reader[bufSXstr] != null)
                                {
                                    tvto.bufSX[j] = reader[bufSXstr].ToString();
                                }
                                else
                                {

                                    tvto.bufSX[j] = "";
                                }
                            }
                            catch {
                                tvto.bufSX[j] = "";
                            }

                            bufSXstr = "bufVX" + (j + 1).ToString();
                            if (reader[bufSXstr] != null)
                            {
                                string str = reader[bufSXstr].ToString();
                                tvto.bufVX[j] = myIntParse(str);

                               
                            }
                            else
                            {
                                tvto.bufVX[j] = 0;
                            }

                        }

                        //2.93.1
                        try
                        {

                            string bufSXstr = "bufMemo1";
                            if (reader[bufSXstr] != null)
                            {
                                tvto.bufMemo1 = reader[bufSXstr].ToString();
                            }
                            else
                            {
                                tvto.bufMemo1 = "";
                            }

                            bufSXstr = "bufMemo2";
                            if (reader[bufSXstr] != null)
                            {
                                tvto.bufMemo2 = reader[bufSXstr].ToString();
                            }
                            else
                            {
                                tvto.bufMemo2 = "";
                            }
                        }
                        catch
                        {

                        }


                        // As in chargeOptionsSQL, ok becomes 1 only after a row was read.
                        ok = 1;
                    }

                    reader.Close();
                    reader.Dispose();
                    comm.Dispose();

                   
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("chargeUserOptionsCE error=" + error.ToString()); ;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }


            return tvto;
        }

        

        /// <summary>
        /// Makes sure a usersOptions row exists for userNum, overwrites all its bufSX, bufVX and
        /// memo columns, then stamps exitDate on the Journal row matching BDDID. All three steps
        /// share one connection, so a failure in the Journal update comes after the options are
        /// already written.
        /// </summary>
        public void sauveUserOptionsSQL(TELREVEXUserOptions tvto, int userNum, int BDDID )
        {
            error = null;
          
           int j;
           
            SqlConnection conn = null;


            try
            {
                conn = new SqlConnection(myConnectionString);
                if (conn != null)
                {
                    conn.Open();

                    //Test if rows doit echist

                    string myQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=@userNum);";
                    SqlCommand comm = new SqlCommand(myQuery);
                    comm.Connection = conn;

                    comm.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;

                    SqlDataReader reader = comm.ExecuteReader();

                    int textOk = 0;

                    if (reader.Read())
                    {
                        textOk = 1;
                        
                    }

                    reader.Close();
                    reader.Dispose();
                    comm.Dispose();


                    // textOk stays 0 when the SELECT found nothing. The INSERT then creates a bare
                    // row so the UPDATE has one to change.
                    if (textOk == 0)//row not exist
                    {
                        myQuery = "INSERT INTO usersOptions([userNum]) VALUES (@userNum);";
                        comm = new SqlCommand(myQuery);

                        comm.Connection = conn;

                        comm.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;

                        comm.ExecuteNonQuery();
                        comm.Dispose();


                    }


                    // Unlike sauveOptionsSQL, this update includes bufSX1 and bufSX2. Each
                    // fragment starts with a space and ends with a comma, and the memo pair closes
                    // the list. With optionsNumber 1, the text lists bufSX1, then bufVX1, then
                    // bufMemo1 and bufMemo2, followed by the WHERE clause.
                    myQuery = "UPDATE usersOptions SET";


                    for (j = 0; j < tvto.optionsNumber; j++)
                    {
                        myQuery = myQuery + " usersOptions.[bufSX" + (j + 1).ToString() + "]=@bufSX" + (j + 1).ToString() + ",";
                        myQuery = myQuery + " usersOptions.[bufVX" + (j + 1).ToString() + "]=@bufVX" + (j + 1).ToString() + ",";
                    }


                    myQuery += " usersOptions.[bufMemo1]=@bufMemo1,usersOptions.[bufMemo2]=@bufMemo2 WHERE ((usersOptions.userNum)=@userNum);";

                    comm = new SqlCommand(myQuery);

                    comm.Parameters.Add("@userNum", SqlDbType.Int).Value = userNum;

                    comm.Parameters.Add("@bufMemo1", SqlDbType.NVarChar, -1).Value = tvto.bufMemo1 == null ? "" : tvto.bufMemo1;
                    comm.Parameters.Add("@bufMemo2", SqlDbType.NVarChar, -1).Value = tvto.bufMemo2 == null ? "" : tvto.bufMemo2;

                    for (j = 0; j < tvto.optionsNumber; j++)
                    {
                        string fl = "@bufSX" + (j + 1).ToString();
                        comm.Parameters.Add(fl, SqlDbType.NVarChar, -1).Value = tvto.bufSX[j] == null ? "" : tvto.bufSX[j];

                        fl = "@bufVX" + (j + 1).ToString();
                        comm.Parameters.Add(fl, SqlDbType.Int).Value = tvto.bufVX[j];
                    }


                    comm.Connection = conn;
                    comm.ExecuteNonQuery();
                    comm.Dispose();

                    
                   
                    // BDDID is the number ConnectSQL returned for this login. The exit time comes
                    // from the local clock.
                    myQuery = "UPDATE Journal SET Journal.[exitDate]=@maDate WHERE ((Journal.IDMachine)=@BDDID);";
                    comm = new SqlCommand(myQuery);

                    comm.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                    comm.Parameters.Add("@BDDID", SqlDbType.Int).Value = BDDID;

                    comm.Connection = conn;
                    comm.ExecuteNonQuery();
                    comm.Dispose();

                    
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("sauveUserOptionsCE error= " + error.ToString()); ;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }


           


        }

    }
}
