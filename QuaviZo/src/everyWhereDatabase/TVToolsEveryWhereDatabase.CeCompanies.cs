/*
 * Reads and writes a SQL Server Compact database for the partial TVToolsEveryWhereDatabase class.
 * It loads option arrays, checks company logins, reads and changes a company's key and passwords,
 * and registers player and device rows in Computers. chargeOptionsCE must run first: it is the
 * only method here that sets the shared field ok to 1, and every other method returns its default
 * value at once while ok is not 1. Each method opens its own connection from myConnectionString,
 * reports failure through a ref error string rather than by throwing, and closes and disposes the
 * connection in a finally block. The registration methods read a device limit out of the company
 * key through searchKey and extraitMatru, raise it to at least 2, and insert a new Computers row
 * only while the matching rows counted are below that limit.
 */
using System;
using System.Linq;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.OleDb;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Loads the first row of mainOptions into bufSX as text and into bufVX as integers through
        /// myIntParse, and returns true only when a row was read. Reading that row is the only way
        /// ok becomes 1, which unlocks the other methods in this class.
        /// </summary>
        public bool chargeOptionsCE(ref string errorT)
        {
            SqlCeConnection connectionT = null;
            bool result = false;
            try 
            {
                // If the constructor throws, control goes straight to the return with result still
                // false and errorT holding the message.
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishChargeOptionsCE;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();
                    string SQL4 = "SELECT * FROM mainOptions;";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    // CloseConnection makes reader.Close also close the connection, so by the time
                    // the finally block runs, State is normally Closed and only Dispose is called.
                    SqlCeDataReader reader = cmd4.ExecuteReader(CommandBehavior.CloseConnection);                            
                    Int32 amount = reader.FieldCount; 

                    // Only the first row is used. An empty table leaves result false and ok
                    // unchanged.
                    if (reader.Read())
                    {
                        string myS;
                        string myKey;
                        int i;

                        // Column names are 1-based while the arrays are 0-based: with i = 0 the
                        // loop reads bufSX1 into bufSX[0] and bufVX1 into bufVX[0]. A missing
                        // column makes the indexer throw, which lands in the catch and makes the
                        // method return false.
                        for (i = 0; i < optionsNumber; i++)
                        {
                            myKey = "bufSX" + (i + 1).ToString();
                            // A database NULL comes back as DBNull rather than null, so this test
                            // passes and the slot receives an empty string.
                            if (reader[myKey] != null)
                            {
                                bufSX[i] = reader[myKey].ToString();
                            }
                            myKey = "bufVX" + (i + 1).ToString();
                            if (reader[myKey] != null)
                            {
                                myS = reader[myKey].ToString();
                                bufVX[i] = myIntParse(myS);
                            }
                        }
                        // ok is set only after every column has been copied, so a failure part-way
                        // through the loop leaves ok at whatever value it had before.
                        ok = 1;
                        result = true;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    // The goto passes through the finally block on its way out, so the connection
                    // is still disposed before the return.
                    goto finishChargeOptionsCE;
                }
                finally
                {
                    // Close is called only while the connection is Open, because the reader may
                    // already have closed it; Dispose runs in either case.
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
  
        finishChargeOptionsCE:
            return result;
        }

        /// <summary>
        /// Looks up a company by name and password and returns its companyID as text. It returns
        /// "0" when ok is not 1, when no row matches, or when anything fails.
        /// </summary>
        public string ConnectCE(string myPassword, string myCompany,ref string errorT)
        {
            string result = "0";
            string myKey;
            SqlCeConnection connectionT = null;
            // Returns "0" without touching the database unless chargeOptionsCE has already set ok
            // to 1.
            if (ok != 1) return result;
            try 
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishConnectCE;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();

                    // updateDatabaseDefinitionCE receives the already open connection by reference
                    // before the login query runs. It shares errorT, so any text it leaves there
                    // is kept even when the login query succeeds.
                    updateDatabaseDefinitionCE(ref connectionT, ref errorT);

                    // The two ? markers are filled by position, so the Add calls below must stay
                    // in Name, password order. Null arguments are sent as empty strings.
                    string SQL4 = "SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Parameters.AddWithValue("@Name", myCompany ?? "");
                    cmd4.Parameters.AddWithValue("@password", myPassword ?? "");
                    cmd4.Connection = connectionT;
                    SqlCeDataReader reader = cmd4.ExecuteReader(CommandBehavior.CloseConnection);

                    // If several rows share the same name and password, only the first row
                    // returned is used.
                    if (reader.Read())
                    {
                        myKey = "companyID";
                        result = reader[myKey].ToString();
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    goto finishConnectCE;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
            finishConnectCE:
            return result;
        }

        /// <summary>
        /// Returns the key column of the company whose companyID equals id. It returns "0" when ok
        /// is not 1, when no row exists, or when an error occurs; errorT is set only when an error
        /// occurs.
        /// </summary>
        public string searchKeyCE(int id, ref string errorT)
        {
            string result = "0";
            string myKey;
            SqlCeConnection connectionT = null;
            if (ok != 1) return result;
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishKey;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();

                    // id is an int, so concatenating it adds only digits and possibly a minus sign
                    // to the SQL text.
                    string SQL4 = "SELECT * FROM Companies WHERE ((Companies.companyID)=" + id + ");";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    SqlCeDataReader reader = cmd4.ExecuteReader(CommandBehavior.CloseConnection);

                    if (reader.Read())
                    {
                        myKey = "key";
                        // A NULL key comes back as DBNull and therefore as an empty string, which
                        // is different from the "0" returned when no row is found.
                        result = reader[myKey].ToString();
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    goto finishKey;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
            finishKey:
            return result;
        }

        /// <summary>
        /// Overwrites the Name and password of the company with the given id. It returns "not ok"
        /// only when ok is not 1; every other path, including a caught failure, returns "OK
        /// changeCompany", so errorT is what shows whether the update ran.
        /// </summary>
        public string changeCompanyCE(int id, string company, string password,ref string errorT)
        {
            string result = "not ok";
            SqlCeConnection connectionT = null;
            if (ok != 1) return result;
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishChangeCompany;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();

                    // The id is joined into the SQL text, while Name and password go through the
                    // two positional ? markers, which are filled in Add order.
                    string SQL4 = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + id + ");";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Parameters.AddWithValue("@Name", company ?? "");
                    cmd4.Parameters.AddWithValue("@password", password ?? "");
                    cmd4.Connection = connectionT;
                    // If no row has this id, the update changes nothing and raises no error.
                    cmd4.ExecuteNonQuery();
                    cmd4.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    goto finishChangeCompany;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
            finishChangeCompany:
            return "OK changeCompany";
        }

        /// <summary>
        /// Writes one name, password and key into Companies and returns true once the statement has
        /// run. error is cleared on entry, so a false result with an empty error means ok was not
        /// 1.
        /// </summary>
        public bool forceCompanyCE(string company, string password, string key, ref string error)
        {
            SqlCeConnection connectionT = null;
            bool result = false;
            error = "";
            if (ok != 1) return result;
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                error = e.Message;
                goto finishChangeCompany;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();
                    // The statement has no WHERE clause, so it writes the same three values into
                    // every row of Companies.
                    string SQL4 = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=?,Companies.[key]=?;";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Parameters.AddWithValue("@Name", company ?? "");
                    cmd4.Parameters.AddWithValue("@password", password ?? "");
                    // A null or empty key is sent as an empty string with a fixed parameter size
                    // of 50.
                    if (key == null || key == "")
                    {
                        cmd4.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The parameter size is twice one more than the key's length: a
                        // 4-character key gives (4 + 1) * 2 = 10.
                        int intT = key.Length;
                        intT++;
                        int lenOfString = intT * 2;
                        cmd4.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, lenOfString).Value = key;  
                    }
                    cmd4.Connection = connectionT;
                    cmd4.ExecuteNonQuery();
                    cmd4.Dispose();
                    // result becomes true as soon as ExecuteNonQuery returns, however many rows
                    // were changed.
                    result = true;
                }
                catch (Exception e)
                {
                    error = e.Message;
                    goto finishChangeCompany;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
            finishChangeCompany:
            return result;
        }

        /// <summary>
        /// Replaces the key of the company with the given id by the value in name. As in
        /// changeCompanyCE, "not ok" comes back only when ok is not 1, every other path returns "OK
        /// changeCompany", and errorT carries any failure.
        /// </summary>
        public string changeKeyCE(int id, string name , ref string errorT)
        {
            string result = "not ok";
            SqlCeConnection connectionT = null;
            if (ok != 1) return result;
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishChangeCompany;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();
                    string SQL4 = "UPDATE Companies SET Companies.[key]=?";
                    SQL4 += " WHERE ((Companies.companyID)=" + id + ");";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    // Uses the same sizing rule as forceCompanyCE: a null or empty value gets size
                    // 50, otherwise the size is (length + 1) * 2, so a 20-character value gets 42.
                    if (name == null || name == "")
                    {
                        cmd4.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int intT = name.Length;
                        intT++;
                        int lenOfString = intT * 2;
                        cmd4.Parameters.Add("@key", System.Data.SqlDbType.NVarChar, lenOfString).Value = name;
                    }
                    cmd4.Connection = connectionT;
                    cmd4.ExecuteNonQuery();
                    cmd4.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    goto finishChangeCompany;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
            finishChangeCompany:
            return "OK changeCompany";
        }
        
        /// <summary>
        /// Returns the passwordforRegister column of the company whose companyID equals
        /// myCompanyID. It returns "0" when ok is not 1, when no row matches, or when a failure
        /// occurs.
        /// </summary>
        public string findCompanyRegisterPasswordCE(int myCompanyID, ref string errorT)
        {
            string result = "0";
            SqlCeConnection connectionT = null;
            if (ok != 1) return result;
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finishFinCompanyRegisterPassword;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();

                    string SQL4 = "SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID + "));";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    SqlCeDataReader reader = cmd4.ExecuteReader(CommandBehavior.CloseConnection);

                    if (reader.Read())
                    {
                        // A NULL passwordforRegister comes back as an empty string, which is
                        // different from the "0" returned when no row matches.
                        result = reader["passwordforRegister"].ToString();
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch (Exception e)
                {
                    errorT = e.Message;
                    goto finishFinCompanyRegisterPassword;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
        finishFinCompanyRegisterPassword:
            return result;
        }

        /// <summary>
        /// Registers a PC player in Computers and returns its counterID as text, or "0" when ok is
        /// not 1, the device limit is reached, or an error occurs. nameComplet may hold several
        /// names joined by the separator character (char)164. The first name is the base name, and
        /// each later one becomes an extra row named base-name. An existing row with the same base
        /// name, machineCode and type is returned without inserting anything.
        /// </summary>
        public string insertPlayerPCCE(string machineCode,string nameComplet,int type, int myCompanyID,ref string errorT)
        {
            int result = 0;
            SqlCeConnection connectionT = null;
            string nameT;
            if (ok != 1) return result.ToString();
            try
            {
                // A null nameComplet throws here, the outer catch handles it, and "0" is returned.
                int pos = nameComplet.IndexOf((char)164);
                if (pos != -1)
                {
                    nameT = nameComplet.Substring(0, pos);
                }
                else
                {
                    nameT = nameComplet;
                }
                // This default limit is kept when no key is found or the key cannot be decoded.
                int maxDevice = 2;
                // searchKey and extraitMatru share errorT, so any text they leave there is kept
                // even when the registration then succeeds.
                string keyT = searchKey(myCompanyID, ref errorT);
                if (keyT != "0")
                {
                    string activationTVScheduler = "";
                    string activationTVSchedulerTrial = "";
                    string maxNumberOfDevices = "";
                    string expirationTVScheduler = "";
                    string expirationTVSchedulerExtend = "";
                    string reserved1TVScheduler = "";
                    string reserved2TVScheduler = "";
                    if (extraitMatru(keyT, ref activationTVScheduler, ref activationTVSchedulerTrial, ref maxNumberOfDevices, ref expirationTVScheduler, ref expirationTVSchedulerExtend, ref reserved1TVScheduler, ref reserved2TVScheduler, ref errorT))
                    {
                        try
                        {
                            // Here the limit is parsed from maxNumberOfDevices. A parse failure is
                            // swallowed and the default is kept.
                            maxDevice = myIntParse(maxNumberOfDevices);
                        }
                        catch
                        {
                        }
                    }
                }
                // The limit never drops below 2, so a stored 0 or 1 still allows two devices.
                if (maxDevice < 2)
                {
                    maxDevice = 2;
                }
                // Unlike the other methods, a failing constructor here is handled by the same
                // outer catch as query errors.
                connectionT = new SqlCeConnection(myConnectionString);
                if (connectionT != null)
                {
                    connectionT.Open();
                    // Doubling single quotes keeps a name such as O'Brien inside the quoted
                    // literal of the lookup text.
                    string nameS = nameT.Replace("'", "''");
                    string machineCodeS = (machineCode ?? "").Replace("'", "''");
                    string SQL4 = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + nameS + "') AND ((Computers.machineCode)='" + machineCodeS + "') AND ((Computers.type)=" + type + "));";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    // This reader is opened without CloseConnection because the connection must
                    // stay open for the count and insert that may follow.
                    SqlCeDataReader reader = cmd4.ExecuteReader();

                    if (reader.Read())
                    {
                        // If several rows match, only the first counterID is returned.
                        result = myIntParse(reader["counterID"].ToString());
                        reader.Close();
                        reader.Dispose();
                    }
                    else
                    {
                        reader.Close();
                        reader.Dispose();
                        int nb = 0;
                        // check is number of players smaller than maxDevice // extract nb of players of this type
                        string SQL = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type + ");";
                        // The count covers every row of this type, not just rows of myCompanyID.
                        // If the count throws, nb stays 0 and the insert below still runs with
                        // errorT already set.
                        try
                        {
                            SqlCeCommand cmd5 = new SqlCeCommand(SQL);
                            cmd5.Connection = connectionT;
                            nb = System.Convert.ToInt32(cmd5.ExecuteScalar());
                            cmd5.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = "insertPlayerPC error getting number of devices in Computers " + e.Message;
                        }
                        // Example: with a limit of 3 and 3 rows of this type, 3 >= 3 refuses the
                        // insert and result stays 0.
                        if (nb >= maxDevice)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + nb + "/" + maxDevice + ")";
                        }
                        else
                        {
                            // type and myCompanyID are joined into the SQL text as quoted
                            // literals. The name and machineCode values fill the ? markers in Add
                            // order, each with size 50.
                            SQL = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type + "','" + myCompanyID + "');";
                            SqlCeCommand cmd3 = new SqlCeCommand(SQL);
                            cmd3.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 50).Value = nameT;
                            cmd3.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 50).Value = machineCode;
                            cmd3.Connection = connectionT;
                            cmd3.ExecuteNonQuery();
                            // @@Identity is read on the same connection right after the insert,
                            // which gives the counterID of the new row; Convert.ToInt32 turns the
                            // scalar object into the returned number.
                            string SQL1 = "Select @@Identity";
                            cmd3.CommandText = SQL1;
                            result = System.Convert.ToInt32(cmd3.ExecuteScalar());
                            cmd3.Dispose();
                            // The remaining segments are handled only after the base row exists.
                            // The limit was checked once, before the base insert, so these extra
                            // rows are added without a new count.
                            pos = nameComplet.IndexOf((char)164);
                            if (pos != -1)
                            {
                                nameComplet = nameComplet.Substring(pos + 1);
                                // Each pass takes the text up to the next separator. When no
                                // separator is left, the rest is the last name and nameComplet
                                // becomes null, which ends the loop. Example: segments Main, A and
                                // B give rows Main-A and Main-B after Main. An empty segment, as
                                // left by a trailing separator, still produces a row named
                                // base-name followed by a hyphen.
                                do
                                {
                                    pos = nameComplet.IndexOf((char)164);
                                    if (pos != -1)
                                    {
                                        nameS = nameComplet.Substring(0, pos);
                                        nameComplet = nameComplet.Substring(pos + 1);
                                    }
                                    else
                                    {
                                        nameS = nameComplet;
                                        nameComplet = null;
                                    }
                                    // These extra rows share machineCode, type and company with
                                    // the base row, and their identities are not returned.
                                    SQL = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type + "','" + myCompanyID + "');";
                                    SqlCeCommand cmd8 = new SqlCeCommand(SQL);
                                    cmd8.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 50).Value = nameT + "-" + nameS;
                                    cmd8.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 50).Value = machineCode;
                                    cmd8.Connection = connectionT;
                                    cmd8.ExecuteNonQuery();
                                    cmd8.Dispose();


                                } while (nameComplet != null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
                goto finish;
            }
            finally
            {
                if (connectionT != null)
                {
                    if (connectionT.State == ConnectionState.Open)
                    {
                        connectionT.Close();
                    }
                    connectionT.Dispose();
                }
            }
        // The outer catch jumps here after the finally block has run, so result still holds any
        // counterID read or inserted before the failure.
        finish:
            return result.ToString();
        }
        
        /// <summary>
        /// Finds or registers an Android device (type 2) by name and returns its counterID as text,
        /// or "0". mustSetIP is only ever set to true here, never back to false, and it marks that
        /// the stored IP or MAC differs from what the device reported.
        /// </summary>
        public string findAndroidCE(string name, string machineCode,String mac, int myCompanyID,string ipC, ref bool mustSetIP, ref string errorT)
        {
            int result = 0;
            SqlCeConnection connectionT = null;
            // Only an empty machineCode is replaced by the "Android" placeholder; a null one is
            // left as it is.
            if (machineCode == "")
            {
                machineCode = "Android";
            }
            int type = 2; // android
            if (ok != 1) return result.ToString();
            int maxDevice = 2;
            // Unlike insertPlayerPCCE, this method parses the limit from the
            // activationTVSchedulerTrial value that extraitMatru fills in.
            string keyT = searchKey(myCompanyID, ref errorT);
            if (keyT != "0")
            {
                string activationTVScheduler = "";
                string activationTVSchedulerTrial = "";
                string maxNumberOfDevices = "";
                string expirationTVScheduler = "";
                string expirationTVSchedulerExtend = "";
                string reserved1TVScheduler = "";
                string reserved2TVScheduler = "";
                if (extraitMatru(keyT, ref activationTVScheduler, ref activationTVSchedulerTrial, ref maxNumberOfDevices, ref expirationTVScheduler, ref expirationTVSchedulerExtend, ref reserved1TVScheduler, ref reserved2TVScheduler, ref errorT))
                {
                    try
                    {
                        maxDevice = myIntParse(activationTVSchedulerTrial);
                    }
                    catch
                    {
                    }
                }
            }
            // As elsewhere, any parsed limit below 2 is raised to 2.
            if (maxDevice < 2)
            {
                maxDevice = 2;
            }
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = "findAndroid " + e.Message;
                goto finish;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();
                    // The lookup uses only name and type. machineCode is compared afterwards
                    // instead of being used to select the row, and a null name throws here.
                    string nameS = name.Replace("'", "''");
                    string SQL4 = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + nameS + "') AND ((Computers.type)=" + type + "));";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    string machineCodeX = "";
                    string bufS4 = "";
                    string bufS5 = "";
                    SqlCeDataReader reader = cmd4.ExecuteReader();
                    if (reader.Read())// player already in database
                    {
                        try
                        {
                            // If a column is missing, the catch records the error and the method
                            // goes on with whatever values were read before the failure.
                            result = myIntParse(reader["counterID"].ToString());
                            machineCodeX = reader["machineCode"].ToString();
                            bufS4 = reader["S4"].ToString();
                            bufS5 = reader["S5"].ToString();
                            reader.Close();
                            reader.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = "findAndroid: error in Parse " + e.Message;
                        }
                        // A mismatch is reported only when both the incoming code and the stored
                        // code are real codes rather than the "Android" placeholder. counterID is
                        // still returned in that case, so callers must check errorT.
                        if (machineCode != "Android" && machineCode != machineCodeX && machineCodeX != "Android")
                        {
                            errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                        }
                        // check if android device is registered with the right ip and mac and the "listOfAllProcessName", "localIP"
                        string selectIP1 = "";
                        // When S4 holds a value, its fourth argument is compared with ipC. When S4
                        // is empty, any non-empty ipC counts as a change. An empty ipC never
                        // raises the flag.
                        if (bufS4 != null && bufS4 != "")
                        {
                            selectIP1 = getArgument(bufS4, 4);
                            if (ipC != "")
                            {
                                if (selectIP1 != ipC)
                                {
                                    mustSetIP = true;
                                }
                            }
                        }
                        else
                        {
                            if (ipC != "")
                            {
                                mustSetIP = true;
                            }
                        }
                        // The first argument of S5 is compared with mac without checking for an
                        // empty mac, so an empty mac checked against a stored one also sets the
                        // flag.
                        string selectIP2 = getArgument(bufS5, 1);
                        if (mac != selectIP2)
                        {
                            mustSetIP = true;
                        }
                    }
                    else // player not previously registered must be inserted if the number of available player is not reached
                    {
                        reader.Close();
                        reader.Dispose();
                        int nb = 0;
                        // check is number of players smaller than maxDevice // extract nb of players of this type
                        string SQL = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type + ");";
                        // The count covers all type 2 rows, whatever their company. A failed count
                        // leaves nb at 0.
                        try
                        {
                            SqlCeCommand cmd5 = new SqlCeCommand(SQL);
                            cmd5.Connection = connectionT;
                            nb = System.Convert.ToInt32(cmd5.ExecuteScalar());
                            cmd5.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + e.Message;
                        }
                        // Example: with a limit of 2 and two Android rows already present, 2 >= 2
                        // sets the error message and the method returns "0".
                        if (nb >= maxDevice)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + nb + "/" + maxDevice + ")";
                        }
                        else
                        {
                            // A new row has no stored IP or MAC yet, so the flag is raised before
                            // the insert is even tried.
                            mustSetIP = true;
                            SQL = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type + "','" + myCompanyID + "');";
                            SqlCeCommand cmd3 = new SqlCeCommand(SQL);
                            cmd3.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 50).Value = name;
                            cmd3.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 50).Value = machineCode;
                            // A failure in the insert or the identity read is caught here, so
                            // result stays 0 and the outer finally still closes the connection.
                            try
                            {
                                cmd3.Connection = connectionT;
                                cmd3.ExecuteNonQuery();
                                string SQL1 = "Select @@Identity";
                                cmd3.CommandText = SQL1;
                                result = System.Convert.ToInt32(cmd3.ExecuteScalar());
                                cmd3.Dispose();
                            }
                            catch (Exception e)
                            {
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    errorT = "findAndroid " + e.Message;
                    goto finish;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
        finish:
            return result.ToString();
        }

        /// <summary>
        /// Registers devices of types 2, 4 and 5 as well as other types. It finds a Computers row
        /// by name and type, checks the row's unique id, and compares the stored network and
        /// variable fields with the reported ones to decide mustSetIP. It reconciles scheduleLevel
        /// in both directions: a stored S1 overwrites the caller's value, and otherwise the
        /// caller's value is saved into S1. level receives the stored Level when that value parses.
        /// An unknown device is inserted only while the combined count of types 2, 4 and 5 is below
        /// the key's limit.
        /// </summary>
        public string findDeviceCE(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace ,ref string scheduleLevel ,int myCompanyID ,string ipC, ref bool mustSetIP ,ref int level , string vars0, string vars1, string vars2, ref string errorT)
        {
            int result = 0;
            SqlCeConnection connectionT = null;
            // An empty machineCode gets a per-type placeholder for types 2, 4 and 5; any other
            // type keeps the empty string.
            if (machineCode == "")
            {
                switch (type)
                {
                    case 2: // android
                        machineCode = "Android";
                        break;
                    case 4:
                        machineCode = "Samsung";
                        break;
                    case 5:
                        machineCode = "HTML5";
                        break;
                } 
            }
            if (ok != 1) return result.ToString();
            int maxDevice = 2;
            string keyT = searchKey(myCompanyID, ref errorT);
            if (keyT != "0")
            {
                string activationTVScheduler = "";
                string activationTVSchedulerTrial = "";
                string maxNumberOfDevices = "";
                string expirationTVScheduler = "";
                string expirationTVSchedulerExtend = "";
                string reserved1TVScheduler = "";
                string reserved2TVScheduler = "";
                if (extraitMatru(keyT, ref activationTVScheduler, ref activationTVSchedulerTrial, ref maxNumberOfDevices, ref expirationTVScheduler, ref expirationTVSchedulerExtend, ref reserved1TVScheduler, ref reserved2TVScheduler, ref errorT))
                {
                    try
                    {
                        // As in findAndroidCE, the limit is parsed from
                        // activationTVSchedulerTrial, and a parse failure keeps the default of 2.
                        maxDevice = myIntParse(activationTVSchedulerTrial);
                    }
                    catch
                    {
                    }
                }
            }
            if (maxDevice < 2)
            {
                maxDevice = 2;
            }
            try
            {
                connectionT = new SqlCeConnection(myConnectionString);
            }
            catch (Exception e)
            {
                errorT = "findDeviceCE " + e.Message;
                goto finish;
            }
            if (connectionT != null)
            {
                try
                {
                    connectionT.Open();
                    // A null name throws here; the catch below handles it and "0" is returned.
                    string nameS = name.Replace("'", "''");
                    string SQL4 = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + nameS + "') AND ((Computers.type)=" + type + "));";
                    SqlCeCommand cmd4 = new SqlCeCommand(SQL4);
                    cmd4.Connection = connectionT;
                    string machineCodeX = "";
                    string scheduleLevelX= "";
                    string bufS4 = "";
                    string bufS5 = "";
                    SqlCeDataReader reader = cmd4.ExecuteReader();
                    if (reader.Read()) // player already in database
                    {
                        try
                        {
                            result = myIntParse(reader["counterID"].ToString());
                            machineCodeX = reader["machineCode"].ToString();
                            // Each optional column is read inside its own try, so a missing S1, S4
                            // or S5 column leaves that buffer empty. Level is read without its own
                            // try, so a missing Level column jumps to the enclosing catch.
                            try
                            {
                                scheduleLevelX = reader["S1"].ToString();   // local scheduler on server
                            }
                            catch {}
                            if (scheduleLevelX == null) scheduleLevelX = "";
                            try
                            {
                                bufS4 = reader["S4"].ToString();     // IP1 // IP2 // backofficeIP
                            }
                            catch {}
                            if (bufS4 == null) bufS4 = "";
                            string levelT = reader["Level"].ToString();
                            try
                            {
                                // level changes only when the stored text parses; otherwise the
                                // caller's value is kept.
                                level = (int.Parse(levelT));
                            }
                            catch {}
                            try
                            {
                                bufS5 = reader["S5"].ToString();     // mac // freeSpace // ipLocal // varsGson{4} // vars0 // vars1 // vars2
                            }
                            catch {}
                            if (bufS5 == null) bufS5 = "";
                            reader.Close();
                            reader.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = "findDeviceCE: error in Parse " + e.Message;
                        }
                        // A mismatch is reported only when neither the incoming code nor the
                        // stored code is one of the placeholders Samsung, HTML5 or Android, and
                        // the two codes differ.
                        if (machineCode!="Samsung" && machineCode != "HTML5" && machineCode!="Android" && machineCode != machineCodeX && machineCodeX != "Android" && machineCodeX != "HTML5" && machineCodeX != "Samsung")
                        {
                            errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                        }
                        // errorT also holds any text left by searchKey and extraitMatru, so an
                        // earlier message skips all the comparisons and the S1 reconciliation
                        // below.
                        if (errorT == null || errorT == "")
                        {
                            // check if android device is registered with the right ip and mac and the "listOfAllProcessName", "localIP"
                            string selectIP = "";
                            // This is the same IP rule as in findAndroidCE: the fourth S4 argument
                            // is compared with ipC, an empty ipC is ignored, and a missing S4
                            // together with a non-empty ipC raises the flag.
                            if (bufS4 != null && bufS4 != "")
                            {
                                selectIP = getArgument(bufS4, 4);
                                if (ipC != "")
                                {
                                    if (selectIP != ipC)
                                    {
                                        mustSetIP = true;
                                    }
                                }
                            }
                            else
                            {
                                if (ipC != "")
                                {
                                    mustSetIP = true;
                                }
                            }
                            // mac
                            string select1 = getArgument(bufS5, 1);
                            // Unlike findAndroidCE, an empty reported value never raises the flag.
                            // A non-empty value raises it when it differs from the value at its S5
                            // position.
                            if (mac != "" && (mac != select1))
                            {
                                mustSetIP = true;
                            }
                            // ip local
                            select1 = getArgument(bufS5, 3);
                            if (ipLocal != "" && (ipLocal != select1))
                            {
                                mustSetIP = true;
                            }
                            // freeSpace
                            select1 = getArgument(bufS5, 2);
                            if (freeSpace != "" && (freeSpace != select1))
                            {
                                mustSetIP = true;
                            }
                            // vars0
                            select1 = getArgument(bufS5, 5);
                            if (vars0 != "" && (vars0 != select1))
                            {
                                mustSetIP = true;
                            }
                            // vars1
                            select1 = getArgument(bufS5, 6);
                            if (vars1 != "" && (vars1 != select1))
                            {
                                mustSetIP = true;
                            }
                            // vars2
                            select1 = getArgument(bufS5, 7);
                            if (vars2 != "" && (vars2 != select1))
                            {
                                mustSetIP = true;
                            }
                            // Example: a stored S1 of "2" and a caller value of "1" hand "2" back
                            // to the caller; an empty stored S1 and a caller value of "1" write
                            // "1" into S1.
                            if (scheduleLevelX != null && scheduleLevelX != "") // scheduleLevel resent from server
                            {
                                if (scheduleLevelX != scheduleLevel)
                                {
                                    scheduleLevel = scheduleLevelX;
                                }
                            }
                            else// scheduleLevel sent locally from device
                            {
                                // The row is addressed by the counterID just read, and a null
                                // scheduleLevel is stored as an empty string.
                                SQL4 = "UPDATE Computers SET [S1]=?";
                                SQL4 += " WHERE (([counterID])=" + result + ");";
                                cmd4 = new SqlCeCommand(SQL4);
                                cmd4.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = scheduleLevel ?? "";
                                cmd4.Connection = connectionT;
                                cmd4.ExecuteNonQuery();
                                cmd4.Dispose();

                            }

                        }
                    }
                    else // device not previously registered must be inserted if the number of available player is not reached
                    {
                        // The reader is closed before the count runs on the same connection.
                        reader.Close();
                        reader.Dispose();
                        int nb = 0;
                        // check is number of devices smaller than maxDevice // extract nb of players of android ,samsung ,html5
                        string SQL = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                        // The limit applies to types 2, 4 and 5 together across all companies, so
                        // a new Samsung device is also counted against existing Android and HTML5
                        // rows. If the count fails, nb stays 0.
                        try
                        {
                            SqlCeCommand cmd5 = new SqlCeCommand(SQL);
                            cmd5.Connection = connectionT;
                            nb = System.Convert.ToInt32(cmd5.ExecuteScalar());
                            cmd5.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = " findDeviceCE error getting number of device in Computers " + e.Message;
                        }

                        // Example: with a limit of 5 and rows of types 2, 4 and 5 totalling 5, a
                        // new device of any of these types is refused.
                        if (nb >= maxDevice)
                        {
                            errorT = " findDeviceCE error inserting Device: too many android devices! (" + nb + "/" + maxDevice + ")";
                        }
                        else
                        {
                            mustSetIP = true;
                            // S1 stores the caller's scheduleLevel at insert time. The ? markers
                            // are filled in PCName, machineCode, S1 order.
                            SQL = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (?, ?,?,'" + type + "','" + myCompanyID + "');";
                            SqlCeCommand cmd3 = new SqlCeCommand(SQL);
                            cmd3.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 50).Value = name;
                            cmd3.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 50).Value = machineCode;
                            cmd3.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = scheduleLevel;
                            try
                            {
                                cmd3.Connection = connectionT;
                                cmd3.ExecuteNonQuery();
                                string SQL1 = "Select @@Identity";
                                cmd3.CommandText = SQL1;
                                result = System.Convert.ToInt32(cmd3.ExecuteScalar());
                                cmd3.Dispose();
                            }
                            catch (Exception e)
                            {
                                errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    errorT = "findDeviceCE " + e.Message;
                    goto finish;
                }
                finally
                {
                    if (connectionT != null)
                    {
                        if (connectionT.State == ConnectionState.Open)
                        {
                            connectionT.Close();
                        }
                        connectionT.Dispose();
                    }
                }
            }
        // As in the other methods, a caught failure jumps here after the cleanup has run, with
        // result holding any counterID found or inserted before the failure.
        finish:
            return result.ToString();
        }

    }
}
