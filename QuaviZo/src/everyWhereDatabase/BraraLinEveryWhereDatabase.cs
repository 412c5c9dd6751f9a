using System;
using System.Text;
using System.Data.SqlClient;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
#if EVW_OTHER_COPY // 009's everyWhereDatabase files hold the built copies; only getDeviceSQL is built from this file
        /// <summary>
        /// Reads the company's registration password. It returns "0" when the ok gate is closed,
        /// when no company row has this ID, or when the query fails; on failure errorT is also set.
        /// </summary>
        public string findCompanyRegisterPasswordSQL(int myCompanyID, ref string errorT)
        {
            string myPassword = "0";

            // Every method behind this gate returns its default value without touching the
            // database unless ok is exactly 1.
            if (ok != 1)
                return myPassword;

            SqlConnection sqlC = null;
            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    string sql = "SELECT * FROM Companies WHERE (((Companies.companyID)=@companyID));";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.Parameters.Add("@companyID", System.Data.SqlDbType.Int).Value = myCompanyID;
                    // CloseConnection ties the connection to the reader, so closing the reader
                    // also closes sqlC. The finally block only closes sqlC if it is still open.
                    SqlDataReader dr = mySqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (dr.Read())
                    {
                        myPassword = dr["passwordforRegister"].ToString();
                    }
                    dr.Close();
                    dr.Dispose();
                    mySqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("getPasswordForRegisterSQL error=" + e.Message);
                errorT = "Database error: failed to get password for register";
            }
            finally
            {
                // This runs on both success and failure, so the connection is always released. Its
                // state is checked first because the reader may already have closed it.
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return myPassword;
        }
        /// <summary>
        /// Registers a player computer, or finds an existing one, and returns its counterID as a
        /// string. "0" means it was not registered; errorT then holds the reason. nameComplet is
        /// the name optionally followed by group names, each introduced by '¤'.
        /// </summary>
        public string insertPlayerPCSQL(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            int myID = 0;

            if (ok != 1)
                return myID.ToString();

            SqlConnection sqlC = null;
            try
            {
                string nameT;
                // Only the part before the first '¤' is the player name. For example, "Lobby¤A¤B"
                // gives the name "Lobby"; A and B are read later as group names. A null
                // nameComplet throws here and the outer catch handles it.
                int p = nameComplet.IndexOf('¤');
                if (p != -1)
                    nameT = nameComplet.Substring(0, p);
                else
                    nameT = nameComplet;

                // The default limit applies when the company has no key, when the key cannot be
                // read, or when its device count does not parse.
                int myNumberDevices = 2;
                string keyTAB = searchKeySQL(myCompanyID, ref errorT);
                if (keyTAB == "0")
                {
                }
                else
                {
                    string matruT = "";
                    string maxScreensT = "";
                    string maxDevicesT = "";
                    string expirationT = "";
                    string keyT = "";
                    string companyT = "";
                    string IDT = "";

                    // extraitMatru splits the company key into fields. This method uses only
                    // maxDevicesT as its limit.
                    bool isOK = extraitMatru(keyTAB, ref matruT, ref maxScreensT, ref maxDevicesT, ref expirationT, ref keyT, ref companyT, ref IDT, ref errorT);
                    if (!isOK)
                    {
                    }
                    else
                    {
                        try
                        {
                            myNumberDevices = myIntParse(maxDevicesT);
                        }
                        catch
                        {
                        }
                    }
                }
                // The limit is never below 2. A key that allows 0 or 1 devices, or a failed parse,
                // still allows 2.
                if (myNumberDevices < 2) myNumberDevices = 2;

                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    // An existing row matches only when name, machine code and type are all equal.
                    // In that case its ID is returned and the device limit is not checked.
                    string sql = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.machineCode)=@MachineCode) AND ((Computers.type)=@Type));";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = nameT;
                    mySqlCommand.Parameters.Add("@MachineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
                    mySqlCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = type;
                    SqlDataReader dr = mySqlCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        myID = dr.GetInt32(dr.GetOrdinal("counterID"));
                        dr.Close();
                        dr.Dispose();
                        mySqlCommand.Dispose();
                    }
                    else
                    {
                        dr.Close();
                        dr.Dispose();
                        mySqlCommand.Dispose();

                        int myAmount = 0;

                        // The count covers every Computers row of this type, whatever company_ID
                        // it has.
                        sql = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=@type);";
                        try
                        {
                            mySqlCommand = new SqlCommand(sql);
                            mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                            mySqlCommand.Connection = sqlC;
                            myAmount = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                            mySqlCommand.Dispose();
                        }
                        catch (Exception e0)
                        {
                            // If the count fails, myAmount stays 0, so the limit check below
                            // passes. errorT keeps this message even if the insert then succeeds.
                            errorT = "insertPlayerPC error getting number of devices in Computers " + e0.Message;
                        }
                        // The check is at-or-above. With a limit of 3 and 3 rows already present,
                        // the fourth is refused and "0" is returned.
                        if (myAmount >= myNumberDevices)
                        {
                            errorT = "insertPlayerPC error inserting Device: too many devices! (" + myAmount + "/" + myNumberDevices + ")";
                        }
                        else
                        {
                            sql = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";
                            mySqlCommand = new SqlCommand(sql);
                            mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = nameT;
                            mySqlCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
                            mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                            mySqlCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = myCompanyID;
                            mySqlCommand.Connection = sqlC;
                            mySqlCommand.ExecuteNonQuery();
                            // get the inserted ID
                            string sqlID = "Select @@Identity";
                            mySqlCommand.CommandText = sqlID;
                            myID = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                            mySqlCommand.Dispose();

                            // create groups
                            p = nameComplet.IndexOf('¤');
                            if (p != -1)
                            {
                                nameComplet = nameComplet.Substring(p + 1);
                                // nameComplet is set to null after the last segment, and that ends
                                // the loop. An empty segment, as in "Lobby¤", still inserts a row
                                // named "Lobby-".
                                while (nameComplet != null)
                                {
                                    string groupT = "";
                                    p = nameComplet.IndexOf('¤');
                                    if (p != -1)
                                    {
                                        groupT = nameComplet.Substring(0, p);
                                        nameComplet = nameComplet.Substring(p + 1);
                                    }
                                    else
                                    {
                                        groupT = nameComplet;
                                        nameComplet = null;
                                    }

	                                sql = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";
	                                mySqlCommand = new SqlCommand(sql);
	                                mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = nameT+"-"+groupT;
	                                mySqlCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
	                                mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
	                                mySqlCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = myCompanyID;
	                                mySqlCommand.Connection = sqlC;
	                                mySqlCommand.ExecuteNonQuery();
	                                mySqlCommand.Dispose();
                            	}
                            }
                        }
                    }	
                }
            }
            catch (Exception e0)
            {
                // Any other failure replaces errorT with the bare exception message. myID may
                // already hold a new ID if the failure came after the main insert.
                errorT =  e0.Message;
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return myID.ToString();
        }
        /// <summary>
        /// Finds or registers an Android device (type 2) by name. It returns its counterID, and
        /// sets mustSetIP when the stored network details differ from those reported. mustSetIP is
        /// only ever set to true here, never cleared.
        /// </summary>
        public string findAndroidSQL(string name,  string machineCode, string mac, int myCompanyID, string ipC,
                                     ref bool mustSetIP, ref string errorT)
        {
            int myID = 0;
            SqlConnection sqlC = null;
            // An empty machine code is replaced by the placeholder "Android". A device reporting
            // no unique ID can then still match and register.
            if (machineCode == "") machineCode = "Android";
            int type = 2;

            if (ok != 1)
                return myID.ToString();
            // get the number of allowed android
            int myNumberDevices = 2;
            string keyTAB = searchKeySQL(myCompanyID, ref errorT);
            if (keyTAB == "0")
            {
            }
            else
            {
                string matruT = "";
                string maxScreensT = "";
                string maxDevicesT = "";
                string expirationT = "";
                string keyT = "";
                string companyT = "";
                string IDT = "";

                bool isOK = extraitMatru(keyTAB, ref matruT, ref maxScreensT, ref maxDevicesT, ref expirationT, ref keyT, ref companyT, ref IDT, ref errorT);
                if (!isOK)
                {
                }
                else
                {
                    try
                    {
                        // For Android devices the limit comes from maxScreensT, not from
                        // maxDevicesT as in insertPlayerPCSQL.
                        myNumberDevices = myIntParse(maxScreensT);
                    }
                    catch
                    {
                    }
                }
            }
            if (myNumberDevices < 2) myNumberDevices = 2;
            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    // The lookup uses name and type only. A machine code mismatch is reported
                    // below instead of failing the query.
                    string sql = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.type)=@Type));";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = name;
                    mySqlCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = type;
                    string know = "";
                    string ip = "";
                    string mac1 = "";
                    SqlDataReader dr = mySqlCommand.ExecuteReader();
                    if (dr.Read())
                    {
                        try
                        {
                            myID = dr.GetInt32(dr.GetOrdinal("counterID"));
                            know = dr["machineCode"].ToString();
                            // S4 and S5 hold several values packed into one string. getArgument
                            // extracts them by position.
                            ip = dr["S4"].ToString();
                            mac1 = dr["S5"].ToString();
                            dr.Close();
                            dr.Dispose();
                            mySqlCommand.Dispose();
                        }
                        catch (Exception e)
                        {
                            // If reading the row fails, the reader is left open here. The
                            // comparisons below then run on whatever fields were read before the
                            // failure.
                            errorT = "findAndroid: error in Parse " + e.Message;
                        }

                        // The identity check is skipped when either the caller or the stored row
                        // uses the "Android" placeholder. Otherwise differing codes set errorT,
                        // but myID is still returned.
                        if (machineCode != "Android")
                        {
                            if (machineCode != know && know != "Android")
                            {
                                errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                            }
                        }
                        string ipDB = "";
                        if (ip != null && ip != "")
                        {
                            // Position 4 of S4 is the stored address, compared with the caller's
                            // ipC. An empty ipC never triggers an update.
                            ipDB = getArgument(ip, 4);
                            if (ipC != "" && ipDB != ipC)
                            {
                                mustSetIP = true;
                            }
                        }
                        else
                        {
                            // No stored address but a reported one means the record must be filled
                            // in.
                            if (ipC != "")
                            {
                                mustSetIP = true;
                            }
                        }
                        // Position 1 of S5 is the stored MAC. Here it is compared even when mac is
                        // empty, so an empty report against a stored MAC sets mustSetIP.
                        string mac11 = getArgument(mac1, 1);
                        if (mac != mac11)
                        {
                            mustSetIP = true;
                        }
                    }
                    else
                    {
                        dr.Close();
                        dr.Dispose();
                        mySqlCommand.Dispose();

                        //Get the number of android devices
                        int myAmount = 0;

                        sql = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=@type);";
                        try
                        {
                            mySqlCommand = new SqlCommand(sql);
                            mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                            mySqlCommand.Connection = sqlC;
                            myAmount = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                            mySqlCommand.Dispose();
                        }
                        catch (Exception e0)
                        {
                            errorT = " findAndroid error getting number of device in Computers " + e0.Message;
                        }
                        // The count is of type 2 rows across all companies. The same at-or-above
                        // rule as insertPlayerPCSQL applies.
                        if (myAmount >= myNumberDevices)
                        {
                            errorT = " findAndroid error inserting Device: too many android devices! (" + myAmount + "/" + myNumberDevices + ")";
                        }
                        else
                        {
                            // This is set before the insert, so a new device is flagged for its
                            // details to be written even if the insert below fails.
                            mustSetIP = true;
                            sql = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (@PCName, @machineCode, @type, @company_ID);";
                            mySqlCommand = new SqlCommand(sql);
                            mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = name;
                            mySqlCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
                            mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                            mySqlCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = myCompanyID;
                            try
                            {
                                mySqlCommand.Connection = sqlC;
                                mySqlCommand.ExecuteNonQuery();
                                // get the inserted ID
                                string sqlID = "Select @@Identity";
                                mySqlCommand.CommandText = sqlID;
                                myID = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                                mySqlCommand.Dispose();
                            }
                            catch (Exception e)
                            {
                                // An insert failure is reported as a likely duplicate under
                                // another company or machine code. myID stays 0.
                                errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception e0)
            {
                errorT = "findAndroid " + e0.Message;
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return myID.ToString();
        }
        /// <summary>
        /// This is the general form of findAndroidSQL for typed devices. It finds the device by
        /// name and type, or else by case-insensitive name within the company, or else registers
        /// it. It returns counterID and sets mustSetIP when any reported detail differs from S4/S5.
        /// scheduleLevel and level are exchanged with the stored row.
        /// </summary>
        public string findDeviceSQL(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC,
                             ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
        {
            int myID = 0;
            SqlConnection sqlC = null;
            if (machineCode == "")
            {
                // Types 2, 4 and 5 get a placeholder machine code when none is given. Any other
                // type keeps the empty string, and that takes part in the identity check below.
                switch (type)
                {
                    case 2:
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
            if (ok != 1)
                return myID.ToString();
            // get the number of allowed android
            int myNumberDevices = 2;
            string keyTAB = searchKeySQL(myCompanyID, ref errorT);
            if (keyTAB == "0")
            {
            }
            else
            {
                string matruT = "";
                string maxScreensT = "";
                string maxDevicesT = "";
                string expirationT = "";
                string keyT = "";
                string companyT = "";
                string IDT = "";

                bool isOK = extraitMatru(keyTAB, ref matruT, ref maxScreensT, ref maxDevicesT, ref expirationT, ref keyT, ref companyT, ref IDT, ref errorT);
                if (!isOK)
                {
                }
                else
                {
                    try
                    {
                        // As in findAndroidSQL, the limit comes from maxScreensT.
                        myNumberDevices = myIntParse(maxScreensT);
                    }
                    catch
                    {
                    }
                }
            }
            if (myNumberDevices < 2) myNumberDevices = 2;
            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    string sql = "SELECT * FROM Computers WHERE (((Computers.PCName)=@PCName) AND ((Computers.type)=@Type));";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = name;
                    mySqlCommand.Parameters.Add("@Type", System.Data.SqlDbType.Int).Value = type;
                    string know = "";
                    string scheduleLevelT = "";
                    string ipDBT = "";
                    string macDBT = "";
                    SqlDataReader dr = mySqlCommand.ExecuteReader();

                    if (dr.Read())
                    {
                        try
                        {
                            myID = dr.GetInt32(dr.GetOrdinal("counterID"));
                            know = dr["machineCode"].ToString();

                            try
                            {
                                // A missing or unreadable column leaves the field empty instead of
                                // failing the whole lookup.
                                scheduleLevelT = dr["S1"].ToString();
                            } catch
                            {
                            }
                            if (scheduleLevelT == null) scheduleLevelT = "";

                            try
                            {
                                ipDBT = dr["S4"].ToString();
                            }
                            catch
                            {
                            }
                            if (ipDBT == null) ipDBT = "";
                            string levelT = dr["Level"].ToString();
                            try
                            {
                                // level is changed only when the stored Level parses as an
                                // integer; otherwise the caller's value is kept.
                                level = int.Parse(levelT);
                            }
                            catch
                            {
                            }
                            
                            try
                            {
                                macDBT = dr["S5"].ToString();
                            }
                            catch
                            {
                            }
                            if (macDBT == null) macDBT = "";

                            dr.Close();
                            dr.Dispose();
                            mySqlCommand.Dispose();
                        }
                        catch (Exception e)
                        {
                            errorT = "findDeviceCE: error in Parse " + e.Message;
                        }

                        // The identity check is skipped if either side is one of the placeholders
                        // "Samsung", "HTML5" or "Android".
                        if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android")
                        {
                            if (machineCode != know && know != "Android" && know != "HTML5" && know != "Samsung")
                            {
                                errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                            }
                        }
                        // The detail comparisons and the S1 write only run when no error has been
                        // recorded. That includes errors already left in errorT by searchKeySQL or
                        // extraitMatru.
                        if (errorT == null || errorT == "")
                        {
                            string ipDB = "";
                            if (ipDBT != null && ipDBT != "")
                            {
                                ipDB = getArgument(ipDBT, 4);
                                if (ipC != "" && ipDB != ipC)
                                {
                                    mustSetIP = true;
                                }
                            }
                            else
                            {
                                if (ipC != "")
                                {
                                    mustSetIP = true;
                                }
                            }
                            // S5 layout by position: 1 is the MAC, 2 is free space, 3 is the local
                            // address, and 5, 6 and 7 are the extra values vars0 to vars2. An
                            // empty reported value never triggers an update.
                            string macDB = getArgument(macDBT, 1);
                            if (mac != "" && mac != macDB)
                            {
                                mustSetIP = true;
                            }
                            string ipLocalDB = getArgument(macDBT, 3);
                            if (ipLocal != "" && ipLocalDB != ipLocal)
                            {
                                mustSetIP = true;
                            }
                            string freeSpaceDB = getArgument(macDBT, 2);
                            if (freeSpace != "" && freeSpace != freeSpaceDB)
                            {
                                mustSetIP = true;
                            }
                            // freeSpaceDB is reused to hold positions 5 to 7 in turn.
                            freeSpaceDB = getArgument(macDBT, 5);
                            if (vars0 != "" && vars0 != freeSpaceDB)
                            {
                                mustSetIP = true;
                            }
                            freeSpaceDB = getArgument(macDBT, 6);
                            if (vars1 != "" && vars1 != freeSpaceDB)
                            {
                                mustSetIP = true;
                            }
                            freeSpaceDB = getArgument(macDBT, 7);
                            if (vars2 != "" && vars2 != freeSpaceDB)
                            {
                                mustSetIP = true;
                            }

                            // A stored S1 takes precedence and is handed back to the caller. Only
                            // when S1 is empty is the caller's scheduleLevel written to the row,
                            // with null stored as "".
                            if (scheduleLevelT != null && scheduleLevelT != "")
                            {
                                if (scheduleLevelT != scheduleLevel)
                                    scheduleLevel = scheduleLevelT;
                            }
                            else
                            {
                                sql = "UPDATE Computers SET [S1]=@S1 WHERE (([counterID])=@ID);";
                                mySqlCommand = new SqlCommand(sql);
                                mySqlCommand.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = scheduleLevel ?? "";
                                mySqlCommand.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = myID;
                                mySqlCommand.Connection = sqlC;
                                mySqlCommand.ExecuteNonQuery();
                                mySqlCommand.Dispose();
                            }
                        }
                    }
                    else
                    {
                        dr.Close();
                        dr.Dispose();
                        mySqlCommand.Dispose();
                        // first search if a child
                        bool mustAdd = true;
                        // This is the fallback when there is no exact name and type match. It
                        // scans all of the company's rows of any type and compares names
                        // case-insensitively. The first match in PCName order is used, so "lobby"
                        // can find "Lobby" even if its type differs.
                        sql = "SELECT * FROM Computers WHERE (Computers.company_ID=@CompanyID) ORDER BY Computers.PCName;";
                        mySqlCommand = new SqlCommand(sql);
                        mySqlCommand.Connection = sqlC;
                        mySqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.Int).Value = myCompanyID;
                        dr = mySqlCommand.ExecuteReader();
                        while (dr.Read()) 
                        {
                            // Column 1 is read as PCName, so the column order of Computers is
                            // relied on here. A NULL name in that column throws and ends in the
                            // outer catch.
                            string nameT = dr.GetString(1);
                            if (String.Compare(nameT, name, System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                mustAdd = false;
                                try
                                {
                                    myID = dr.GetInt32(dr.GetOrdinal("counterID"));
                                    know = dr["machineCode"].ToString();
                                    try
                                    {
                                        scheduleLevelT = dr["S1"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (scheduleLevelT == null) scheduleLevelT = "";

                                    try
                                    {
                                        ipDBT = dr["S4"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (ipDBT == null) ipDBT = "";
                                    string levelT = dr["Level"].ToString();
                                    try
                                    {
                                        level = int.Parse(levelT);
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        macDBT = dr["S5"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (macDBT == null) macDBT = "";

                                    // The reader is closed inside the loop, which is why the loop
                                    // must break straight after a match.
                                    dr.Close();
                                    dr.Dispose();
                                    mySqlCommand.Dispose();
                                }
                                catch (Exception e)
                                {
                                    errorT = "findDeviceCE: error in Parse " + e.Message;
                                }
                                if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android")
                                {
                                    if (machineCode != know && know != "Android" && know != "HTML5" && know != "Samsung")
                                    {
                                        errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                                    }
                                }
                                if (errorT == null || errorT == "")
                                {
                                    string ipDB = "";
                                    if (ipDBT != null && ipDBT != "")
                                    {
                                        ipDB = getArgument(ipDBT, 4);
                                        if (ipC != "" && ipDB != ipC)
                                        {
                                            mustSetIP = true;
                                        }
                                    }
                                    else
                                    {
                                        if (ipC != "")
                                        {
                                            mustSetIP = true;
                                        }
                                    }
                                    string macDB = getArgument(macDBT, 1);
                                    if (mac != "" && mac != macDB)
                                    {
                                        mustSetIP = true;
                                    }
                                    string ipLocalDB = getArgument(macDBT, 3);
                                    if (ipLocal != "" && ipLocalDB != ipLocal)
                                    {
                                        mustSetIP = true;
                                    }
                                    string freeSpaceDB = getArgument(macDBT, 2);
                                    if (freeSpace != "" && freeSpace != freeSpaceDB)
                                    {
                                        mustSetIP = true;
                                    }
                                    freeSpaceDB = getArgument(macDBT, 5);
                                    if (vars0 != "" && vars0 != freeSpaceDB)
                                    {
                                        mustSetIP = true;
                                    }
                                    freeSpaceDB = getArgument(macDBT, 6);
                                    if (vars1 != "" && vars1 != freeSpaceDB)
                                    {
                                        mustSetIP = true;
                                    }
                                    freeSpaceDB = getArgument(macDBT, 7);
                                    if (vars2 != "" && vars2 != freeSpaceDB)
                                    {
                                        mustSetIP = true;
                                    }

                                    if (scheduleLevelT != null && scheduleLevelT != "")
                                    {
                                        if (scheduleLevelT != scheduleLevel)
                                            scheduleLevel = scheduleLevelT;
                                    }
                                    else
                                    {
                                        sql = "UPDATE Computers SET [S1]=@S1 WHERE (([counterID])=@ID);";
                                        mySqlCommand = new SqlCommand(sql);
                                        mySqlCommand.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = scheduleLevel ?? "";
                                        mySqlCommand.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = myID;
                                        mySqlCommand.Connection = sqlC;
                                        mySqlCommand.ExecuteNonQuery();
                                        mySqlCommand.Dispose();
                                    }
                                }
                                // This stops the scan at the first matching name. Reading on would
                                // fail because the reader is already closed.
                                break;
                            }
                        }
	                    // Only when no row matched does execution continue to the limit check and
	                    // insert.
	                    if (!mustAdd)
	                    {

	                    }
	                    else
	                    { 
                            // Reaching this point means the scan read to the end without a match,
                            // so the reader is still open and is closed here.
                            dr.Close();
                            dr.Dispose();
                            mySqlCommand.Dispose();

                            //Get the number of android devices
                            int myAmount = 0;

                            // Types 2, 4 and 5 share one limit, counted across all companies. For
                            // example, with a limit of 5, three Android devices plus two HTML5
                            // devices block any further type 2, 4 or 5 device.
                            sql = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                            try
                            {
                                mySqlCommand = new SqlCommand(sql);
                                mySqlCommand.Connection = sqlC;
                                myAmount = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                                mySqlCommand.Dispose();
                            }
                            catch (Exception e0)
                            {
                                errorT = " findDeviceCE error getting number of device in Computers " + e0.Message;
                            }
                            if (myAmount >= myNumberDevices)
                            {
                                errorT = " findDeviceCE error inserting Device: too many android devices! (" + myAmount + "/" + myNumberDevices + ")";
                            }
                            else
                            {
                                mustSetIP = true;
                                // New rows get the caller's scheduleLevel as S1 straight away, so
                                // the later lookups above take it as stored.
                                sql = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (@PCName, @machineCode, @S1, @type, @company_ID);";
                                mySqlCommand = new SqlCommand(sql);
                                mySqlCommand.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = name;
                                mySqlCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
                                // Unlike the S1 updates, no ?? "" is applied here, so a null
                                // scheduleLevel goes to the parameter as is.
                                mySqlCommand.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                mySqlCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                                mySqlCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = myCompanyID;
                                try
                                {
                                    mySqlCommand.Connection = sqlC;
                                    mySqlCommand.ExecuteNonQuery();
                                    // get the inserted ID
                                    string sqlID = "Select @@Identity";
                                    mySqlCommand.CommandText = sqlID;
                                    myID = System.Convert.ToInt32(mySqlCommand.ExecuteScalar());
                                    mySqlCommand.Dispose();
                                }
                                catch (Exception e)
                                {
                                    errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e0)
            {
                errorT = "findDeviceCE " + e0.Message;
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return myID.ToString();
        }
        /// <summary>
        /// Fills t and returns the PCName only when both counterID and machineCode match. If not, t
        /// is left untouched, errorT is set and "" is returned.
        /// </summary>
        public string findPlayerPCSQL(int id, string machineCode, ref TELREVEXScheduler.sources.BraraLinResponseComputersEVW t, ref string errorT)
        {
            string name = "";

            if (ok != 1)
                return name;

            SqlConnection sqlC = null;
            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    string sql = "SELECT * FROM Computers WHERE (((Computers.counterID)=@id) AND ((Computers.machineCode)=@machineCode));";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    mySqlCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = machineCode;
                    mySqlCommand.Connection = sqlC;
                    SqlDataReader dr = mySqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (dr.Read())
                    {
                        t = new TELREVEXScheduler.sources.BraraLinResponseComputersEVW();
                        // The fields are read by column position 0 to 16, so this mapping depends
                        // on the column order of Computers. A NULL column leaves that field at its
                        // default.
                        if (!dr.IsDBNull(0)) t.counterID = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) { t.PCName = dr.GetString(1); name = t.PCName; }
                        if (!dr.IsDBNull(2)) t.machineCode = dr.GetString(2);
                        if (!dr.IsDBNull(3)) t.type = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) t.company_ID = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) t.Description = dr.GetString(5);
                        if (!dr.IsDBNull(6)) t.MaintenanceType = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) t.MaintenanceLogin = dr.GetString(7);
                        if (!dr.IsDBNull(8)) t.MaintenancePassword = dr.GetString(8);
                        if (!dr.IsDBNull(9)) t.MaintenanceName = dr.GetString(9);
                        if (!dr.IsDBNull(10)) t.S1 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) t.S2 = dr.GetString(11);
                        if (!dr.IsDBNull(12)) t.S3 = dr.GetString(12);
                        if (!dr.IsDBNull(13)) t.S4 = dr.GetString(13);
                        if (!dr.IsDBNull(14)) t.S5 = dr.GetString(14);
                        if (!dr.IsDBNull(15)) t.S6 = dr.GetString(15);
                        if (!dr.IsDBNull(16)) t.level = dr.GetInt32(16);
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id + " machineCode=" + machineCode;
                    }
                    dr.Close();
                    dr.Dispose();
                    mySqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("getComputerSQL error=" + e.Message);
                errorT = "Database error: failed to get computer";
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return name;
        }
#endif
        /// <summary>
        /// Loads a device by counterID alone, without the ok gate. Returns null when there is no
        /// such row or the query fails.
        /// </summary>
        public TVToolsResponseComputersEVW getDeviceSQL(int id, ref string errorT)
        {
            TVToolsResponseComputersEVW t = null;
            string name = "";
            SqlConnection sqlC = null;

            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    string sql = "SELECT * FROM Computers WHERE (Computers.counterID=@id);";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    mySqlCommand.Connection = sqlC;
                    SqlDataReader dr = mySqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (dr.Read())
                    {
                        t = new TVToolsResponseComputersEVW();
                        if (!dr.IsDBNull(0)) t.counterID = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) { t.PCName = dr.GetString(1); name = t.PCName; }
                        if (!dr.IsDBNull(2)) t.machineCode = dr.GetString(2);
                        if (!dr.IsDBNull(3)) t.type = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) t.company_ID = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) t.Description = dr.GetString(5);
                        if (!dr.IsDBNull(6)) t.MaintenanceType = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) t.MaintenanceLogin = dr.GetString(7);
                        if (!dr.IsDBNull(8)) t.MaintenancePassword = dr.GetString(8);
                        if (!dr.IsDBNull(9)) t.MaintenanceName = dr.GetString(9);
                        if (!dr.IsDBNull(10)) t.S1 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) t.S2 = dr.GetString(11);
                        if (!dr.IsDBNull(12)) t.S3 = dr.GetString(12);
                        if (!dr.IsDBNull(13)) t.S4 = dr.GetString(13);
                        if (!dr.IsDBNull(14)) t.S5 = dr.GetString(14);
                        if (!dr.IsDBNull(15)) t.S6 = dr.GetString(15);
                        if (!dr.IsDBNull(16)) t.level = dr.GetInt32(16);
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id;
                    }
                    dr.Close();
                    dr.Dispose();
                    mySqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("getComputerByIdSQL error=" + e.Message);
                errorT = "Database error: failed to get computer by ID";
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return t;
        }
#if EVW_OTHER_COPY // 009's everyWhereDatabase files hold the built copies; only getDeviceSQL is built from this file
        /// <summary>
        /// Renames the player to the part of nameComplet before the first '¤' and moves it to
        /// myCompanyID. Group segments are ignored here. A null nameComplet throws before the try
        /// block and reaches the caller.
        /// </summary>
        public string updatePlayerPCSQL(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            string name = "";

            if (ok != 1)
                return name;

            string nameT;
            int p = nameComplet.IndexOf('¤');
            if (p != -1)
                nameT = nameComplet.Substring(0, p);
            else
                nameT = nameComplet;

            SqlConnection sqlC = null;
            try
            {
                sqlC = new SqlConnection(myConnectionString);
                if (sqlC != null)
                {
                    sqlC.Open();
                    // These are two separate statements, not a transaction. If the second one
                    // fails, the rename stays in place.
                    string sql = "UPDATE Computers SET PCName=@name WHERE ((Computers.counterID)=@id);";
                    SqlCommand mySqlCommand = new SqlCommand(sql);
                    mySqlCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = nameT;
                    mySqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.ExecuteNonQuery();
                    mySqlCommand.Dispose();

                    sql = "UPDATE Computers SET company_ID=@company_ID WHERE ((Computers.counterID)=@id);";
                    mySqlCommand = new SqlCommand(sql);
                    // The int company ID is sent through an NVarChar parameter, so SQL Server
                    // converts it on comparison with company_ID.
                    mySqlCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.NVarChar, 255).Value = myCompanyID;
                    mySqlCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    mySqlCommand.Connection = sqlC;
                    mySqlCommand.ExecuteNonQuery();
                    mySqlCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updatePlayerPCSQL error=" + e.Message);
                errorT = "Database error: failed to update player PC";
            }
            finally
            {
                if (sqlC != null)
                {
                    if (sqlC.State == System.Data.ConnectionState.Open) sqlC.Close();
                    sqlC.Dispose();
                }
            }
            return name;
        }

#endif
    }
    
}//namespace
