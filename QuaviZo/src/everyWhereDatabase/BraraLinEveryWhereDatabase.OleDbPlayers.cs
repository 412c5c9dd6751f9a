/*
 * Stores and queries device records (the Computers table), global option buffers, the company
 * hierarchy and admin commands through OleDb, and hands off to CE or SQL variants when typeDB is 1
 * or 2. Every public method checks typeDB first; any other value falls through to OleDb code
 * against myConnectionString. All methods except chargeOptions and getCompaniesList1 then return
 * an empty or default result unless ok is 1, and chargeOptions sets ok to 1 once it reads a
 * mainOptions row, so it has to succeed before the others touch the database. Each method opens
 * its own connection, closes it in finally, and reports failures through the ref errorT string
 * rather than throwing. Three methods map a Computers row into BraraLinResponseComputersEVW by
 * column position 0 to 16.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Finds a device row by name and type, or registers a new one if the license allows it,
        /// and returns its counterID as text ("0" when nothing was found or inserted). For an
        /// existing row it sets mustSetIP when any reported value differs from the stored one, and
        /// it syncs scheduleLevel in one direction or the other. The ID is returned even when
        /// errorT was set along the way, so callers must check errorT and not only the ID.
        /// </summary>
        public string findDevice(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC, ref bool mustSetIP, ref int level, string vars0, string vars1, string vars2, ref string errorT)
        {
            // A null scheduleLevel becomes empty so it can be compared with S1 and written as the
            // S1 parameter of the UPDATE or INSERT below.
            if (scheduleLevel == null) scheduleLevel = "";
            if (typeDB == 1) return findDeviceCE(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level, vars0, vars1, vars2, ref errorT);
            else if (typeDB == 2) return findDeviceSQL(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level, vars0, vars1, vars2, ref errorT);
            // Stays 0 unless a row is read or an insert reports its identity, so "0" doubles as
            // the not-found and failure result.
            int ID = 0;
            OleDbConnection myAccessConnection = null;
            // An empty machine code gets a fixed label for types 2, 4 and 5; other types keep the
            // empty string. These labels are exempt from the unique-ID check further down, so such
            // devices are matched by name and type alone.
            if (machineCode == "")
            {
                if (type == 2) machineCode = "Android";
                else if (type == 4) machineCode = "Samsung";
                else if (type == 5) machineCode = "HTML5";
            }

            // The options must have been loaded (ok == 1) before any lookup, or "0" is returned
            // without touching the license or the database.
            if (ok != 1) return ID.ToString();

            string myDB = "";
            string myLicense = "";
            string myDone1 = "";
            string myLastSchedule = "";
            string myLastWake = "";
            string myCrypto = "";
            string myAzureParameters = "";
            // Default device limit; it is also the floor applied after parsing the license.
            int maxPlayers = 2;

            // The code treats a returned "0" as no license and keeps the default limit. Otherwise
            // extraitMatru splits the license string into its parts, and the part received in
            // myLicense becomes the limit.
            string license = searchKey(myCompanyID, ref errorT);
            if (license != "0")
            {
                if (extraitMatru(license, ref myDB, ref myLicense, ref myDone1, ref myLastSchedule, ref myLastWake, ref myCrypto, ref myAzureParameters, ref errorT))
                {
                    try
                    {
                        // Any exception from parsing is swallowed and leaves the default of 2.
                        maxPlayers = myIntParse(myLicense);
                    }
                    catch
                    {

                    }
                }
            }
            // Clamps the limit so that at least two devices are always allowed: a license value of
            // "1" or "0" gives 2, while "10" gives 10.
            if (maxPlayers < 2) maxPlayers = 2;

            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();
                    // The name is bound as the positional parameter. The type is an int, so
                    // concatenating it cannot break the query text. Only the first matching row is
                    // used.
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type + "));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    // A null name is sent as an empty string so the parameter always has a value.
                    myCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    myCommand.Connection = myAccessConnection;
                    string myMachineCode = "";
                    string myScheduleLevel = "";
                    string myIPGlobalC = "";
                    string myFreeSpace = "";
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        try
                        {
                            // Columns are read by name here. S1 holds the schedule level, S4 a
                            // list whose argument 4 is compared with ipC, and S5 a list whose
                            // arguments are compared with mac, freeSpace, ipLocal and vars0 to
                            // vars2.
                            ID = myIntParse(myReader["counterID"].ToString());
                            myMachineCode = myReader["machineCode"].ToString();
                            // Each optional column read has its own try so that a missing column
                            // leaves its field empty and the other fields are still read.
                            try
                            {
                                myScheduleLevel = myReader["S1"].ToString();
                            }
                            catch
                            {
                            }
                            try
                            {
                                myIPGlobalC = myReader["S4"].ToString();
                            }
                            catch
                            {

                            }
                            if (myIPGlobalC == null) myIPGlobalC = "";
                            // Level is read outside a per-field guard, so a missing Level column
                            // jumps to the outer parse catch and skips S5.
                            string lev = myReader["Level"].ToString();
                            try
                            {
                                // If the text is not an integer, the caller's incoming level is
                                // kept.
                                level = int.Parse(lev);
                            }
                            catch
                            {

                            }
                            try
                            {
                                myFreeSpace = myReader["S5"].ToString();
                            }
                            catch
                            {

                            }
                            if (myFreeSpace == null) myFreeSpace = "";
                            myReader.Close();
                        }
                        catch (Exception x)
                        {
                            // A parse failure puts text into errorT, which makes the sync block
                            // below skip entirely. ID may already hold the row's counterID and is
                            // still returned.
                            errorT = "findDevice: error in Parse " + x.Message;
                        }

                        // A device is rejected only when both the incoming code and the stored
                        // code are real unique IDs and they differ. For example, incoming "ABC"
                        // against stored "XYZ" gives the error, while incoming "Android",
                        // "Samsung" or "HTML5", or a stored "Android" or "HTML5", never does.
                        if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" && machineCode != myMachineCode && myMachineCode != "Android" && myMachineCode != "HTML5" && myMachineCode != "Android")
                            errorT = "findDevice error: same device name, but not the same uniqueID in database. Cannot connect.";
                        // The sync runs only when errorT is empty at this point. Text left by the
                        // caller, by searchKey or extraitMatru, or by the parse above all prevent
                        // it.
                        if (errorT == null || errorT == "")
                        {
                            string ipC1 = "";
                            if (myIPGlobalC != null && myIPGlobalC != "")
                            {
                                // Argument 4 of S4 is compared with the caller's ipC. An empty S4
                                // with a non-empty ipC also raises mustSetIP. An empty ipC never
                                // does.
                                ipC1 = getArgument(myIPGlobalC, 4);
                                if (ipC != "" && ipC1 != ipC)
                                {
                                    mustSetIP = true;
                                }
                            }
                            else if (ipC != "")
                            {
                                mustSetIP = true;
                            }
                            // S5 is treated as a list: argument 1 is checked against mac, 2
                            // against freeSpace, 3 against ipLocal, and 5 to 7 against vars0 to
                            // vars2. Empty reported values are skipped, and mustSetIP is only ever
                            // set to true here, so a caller's initial true stays true.
                            string linkC = getArgument(myFreeSpace, 1);
                            if (mac != "" && mac != linkC)
                            {
                                mustSetIP = true;
                            }
                            string linkC1 = getArgument(myFreeSpace, 3);
                            if (ipLocal != "" && linkC1 != ipLocal)
                            {
                                mustSetIP = true;
                            }
                            string linkC2 = getArgument(myFreeSpace, 2);
                            if (freeSpace != "" && freeSpace != linkC2)
                            {
                                mustSetIP = true;
                            }

                            linkC2 = getArgument(myFreeSpace, 5);
                            if (vars0 != "" && vars0 != linkC2)
                            {
                                mustSetIP = true;
                            }
                            linkC2 = getArgument(myFreeSpace, 6);
                            if (vars1 != "" && vars1 != linkC2)
                            {
                                mustSetIP = true;
                            }
                            linkC2 = getArgument(myFreeSpace, 7);
                            if (vars2 != "" && vars2 != linkC2)
                            {
                                mustSetIP = true;
                            }



                            // A non-empty stored S1 wins and is copied back to the caller. An
                            // empty S1 is filled from the caller's scheduleLevel, which may itself
                            // be empty.
                            if (myScheduleLevel != null && myScheduleLevel != "")
                            {
                                if (myScheduleLevel != scheduleLevel)
                                {
                                    scheduleLevel = myScheduleLevel;
                                }
                            }
                            else
                            {
                                myQuery = "UPDATE Computers SET [S1]=?";

                                // The WHERE clause uses the counterID read above. If the parse
                                // failed before ID was set, this branch is not reached because
                                // errorT is non-empty.
                                myQuery = myQuery + " WHERE (([counterID])=" + ID + ");";
                                myCommand = new OleDbCommand(myQuery);
                                // The parameter is fixed at 255 characters, the same width used
                                // for S1 in the INSERT.
                                myCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = scheduleLevel;
                                myCommand.Connection = myAccessConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }

                        }
                    }
                    else
                    {
                        // The reader is closed before further commands run on the same connection.
                        myReader.Close();
                        int actualNumber = 0;
                        // Counts every device of types 2, 4 and 5 across all companies, not only
                        // myCompanyID. The result is compared with the license limit whatever type
                        // is being inserted.
                        myQuery = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                        try
                        {
                            myCommand = new OleDbCommand(myQuery);
                            myCommand.Connection = myAccessConnection;
                            // ExecuteScalar's result is cast straight to int. If the count or the
                            // cast throws, actualNumber stays 0 and errorT is set, and the insert
                            // below is still attempted.
                            actualNumber = (int)myCommand.ExecuteScalar();
                        }
                        catch (Exception x)
                        {
                            errorT = " findDevice error getting number of device in Computers " + x.Message;
                        }

                        // The limit is reached when the count equals maxPlayers. For example, with
                        // maxPlayers 2 and two existing devices the insert is refused. The error
                        // text includes the parsed license parts.
                        if (actualNumber >= maxPlayers)
                        {
                            errorT = " findDevice error inserting Device: too many android devices! (" + actualNumber + "/" + maxPlayers + ") var=" + myLicense + " var2=" + myDone1 + " var3=" + myLastSchedule;
                        }
                        else
                        {
                            // A new registration always asks the caller to send its network
                            // details, since none of the S4 or S5 fields exist yet.
                            mustSetIP = true;
                            // Type and company ID are written as quoted literals. Name,
                            // machineCode and S1 are bound positionally in the order of the three
                            // question marks, so the three Parameters.Add calls must stay in that
                            // order.
                            myQuery = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (?, ?,?,'" + type + "','" + myCompanyID + "');";
                            myCommand = new OleDbCommand(myQuery);
                            myCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = name;
                            myCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = machineCode;
                            myCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = scheduleLevel;
                            try
                            {
                                myCommand.Connection = myAccessConnection;
                                myCommand.ExecuteNonQuery();
                                // @@Identity is read on the same open connection right after the
                                // insert, giving the counterID of the new row.
                                string strSQL = "Select @@Identity";
                                myCommand.CommandText = strSQL;
                                ID = (int)myCommand.ExecuteScalar();
                                myCommand.Dispose();
                            }
                            catch (Exception x)
                            {
                                // Any failure of the insert or of the identity read leaves ID at
                                // 0, so "0" is returned with this message.
                                errorT = " findDevice error inserting Device: must be already inserted with a different company or different machine code error=" + x.Message;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Catches connection or query failures outside the inner handlers. ID keeps
                // whatever value it had reached.
                errorT = "findDevice " + x.Message;
            }
            finally
            {
                // Closes the connection only if it is still open. Other methods use
                // CloseConnection readers that may already have closed it.
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open)
                        myAccessConnection.Close();
                }
            }

            return ID.ToString();
        }

        /// <summary>
        /// Loads the Computers row whose counterID and machineCode both match, fills t, and returns
        /// the PCName. The return is "" when the row is not found, when PCName is null, when
        /// options are not loaded, or on error.
        /// </summary>
        public string findPlayerPC(int id, string machineCode, ref BraraLinResponseComputersEVW t, ref string errorT)
        {
            if (typeDB == 1) return findPlayerPCCE(id, machineCode, ref t, ref errorT);
            else if (typeDB == 2) return findPlayerPCSQL(id, machineCode, ref t, ref errorT);
            string myPlayerPCData = "";
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return myPlayerPCData;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();
                    // The id is an int concatenated into the query. The machine code is bound
                    // positionally, and null is sent as an empty string.
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=?));";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    myCommand.Connection = myAccessConnection;
                    // With CloseConnection, closing the reader also closes the connection, so
                    // finally finds it already closed.
                    OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (myReader.Read())
                    {
                        // t is replaced only when a row matches; otherwise the caller's object is
                        // left untouched. Columns are read by position and assume this order: 0
                        // counterID, 1 PCName, 2 machineCode, 3 type, 4 company_ID, 5 Description,
                        // 6 to 9 maintenance fields, 10 to 15 S1 to S6, 16 level. Null columns
                        // keep the default values. A column whose stored type differs from the Get
                        // call throws, which lands in the catch.
                        t = new BraraLinResponseComputersEVW();
                        //entête
                        if (!myReader.IsDBNull(0))
                            t.counterID = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                        {
                            t.PCName = myReader.GetString(1);
                            // Only PCName feeds the return value, so a matched row with a null
                            // name still returns "".
                            myPlayerPCData = t.PCName;
                        }
                        if (!myReader.IsDBNull(2))
                            t.machineCode = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            t.type = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            t.company_ID = myReader.GetInt32(4);

                        if (!myReader.IsDBNull(5))
                            t.Description = myReader.GetString(5);
                        if (!myReader.IsDBNull(6))
                            t.MaintenanceType = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7))
                            t.MaintenanceLogin = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            t.MaintenancePassword = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            t.MaintenanceName = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            t.S1 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11))
                            t.S2 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12))
                            t.S3 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13))
                            t.S4 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14))
                            t.S5 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15))
                            t.S6 = myReader.GetString(15);
                        if (!myReader.IsDBNull(16))
                            t.level = myReader.GetInt32(16);
                     }
                    else
                    {
                        // A missing row is reported only through errorT; the return stays "".
                        errorT = "cannot find PlayerPC in Database";
                    }


                    myReader.Close();
                }
            }
            catch (Exception x)
            {
                errorT = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return myPlayerPCData;
        }

        /// <summary>
        /// Renames a device and moves it to another company. It always returns "", so success shows
        /// only as an empty errorT.
        /// </summary>
        public string updatePlayerPC(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            if (typeDB == 1) return updatePlayerPCCE(id, machineCode, nameComplet, myCompanyID, ref errorT);
            else if (typeDB == 2) return updatePlayerPCSQL(id, machineCode, nameComplet, myCompanyID, ref errorT);
            string myPlayerPCData = "";
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return myPlayerPCData;
            // Only the text before the first '¤' becomes the name, so "Lobby¤x" is stored as
            // "Lobby". nameComplet must not be null, because this runs before the try.
            int pos1 = nameComplet.IndexOf('¤');
            string name1;
            if (pos1 != -1) name1 = nameComplet.Substring(0, pos1);
            else
                name1 = nameComplet;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    // The name and the company are changed by two separate commands. If the second
                    // fails, the rename already done is kept.
                    OleDbCommand myCommand = new OleDbCommand("UPDATE Computers SET PCName=? WHERE ((Computers.counterID)=" + id + ");");
                    myCommand.Parameters.AddWithValue("@PCName", name1);
                    myCommand.Connection = myAccessConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // The company ID is written as a quoted literal and the id is concatenated,
                    // both from ints.
                    myCommand = new OleDbCommand("UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");");
                    myCommand.Connection = myAccessConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception x)
            {
                errorT = x.Message;

            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return myPlayerPCData;
        }

        /// <summary>
        /// Reads the first mainOptions row into the bufSX and bufVX buffers and sets ok to 1, which
        /// the other methods require. It is not itself gated on ok, so it can be called first. It
        /// returns true only when a row was read without error.
        /// </summary>
        public bool chargeOptions(ref string errorT)
        {
            if (typeDB == 1) return chargeOptionsCE(ref errorT);
            else if (typeDB == 2) return chargeOptionsSQL(ref errorT);
            bool vr = false;
            OleDbConnection myAccessConnection = null;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    string myQuery = "SELECT * FROM mainOptions;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myAccessConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    int fCount = myReader.FieldCount;

                    if (myReader.Read())
                    {
                        string test = "";
                        int i = 0;
                        // Reads optionsNumber pairs of columns with 1-based names. For example,
                        // optionsNumber 3 reads bufSX1 to bufSX3 and bufVX1 to bufVX3 into indexes
                        // 0 to 2. A missing column makes the indexer throw, the catch runs, and ok
                        // is not set.
                        for (i = 0; i < optionsNumber; i++)
                        {
                            test = "bufSX" + (i + 1);
                            // A DBNull value passes the null check and is stored as "" through
                            // ToString.
                            if (myReader[test] != null) bufSX[i] = myReader[test].ToString();

                            test = "bufVX" + (i + 1);
                            if (myReader[test] != null)
                            {
                                string truc = myReader[test].ToString();
                                // The numeric options are stored as parsed integers, using the
                                // same myIntParse used elsewhere for text fields.
                                bufVX[i] = myIntParse(truc);

                            }
                        }
                        // ok is set only after every option column has been read, so a partial
                        // read leaves the other methods blocked.
                        this.ok = 1;
                        vr = true;
                    }


                    myReader.Close();

                }
            }
            catch (Exception x)
            {
                errorT = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return vr;
        }

        /// <summary>
        /// Appends the company at index num, then walks the whole list for companies whose master
        /// is that company, recursing depth-first into each one. For example, with ids [1,2,3],
        /// masters [0,1,2] and num 1, it adds 2 and then 3. The three input lists must be parallel,
        /// and the master links must contain no cycle or self-reference, or the recursion never
        /// ends.
        /// </summary>
        public void getCompaniesList1(ref List<int> id1, ref List<int> master1, ref List<string> name1, int num, List<int> id, List<int> master, List<string> name)
        {
            id1.Add(id[num]);
            master1.Add(master[num]);
            name1.Add(name[num]);
            // With a single company there can be no children, so only that company is added.
            if (id.Count > 1)
            {
                for (int i = 0; i < id.Count; i++)
                {
                    if (master[i] == id[num])
                    {
                        getCompaniesList1(ref id1, ref master1, ref name1, i, id, master, name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns either every company or the requested company with all its descendants,
        /// depending on whether its master is 0. Errors go into the response's error field, not
        /// into errorT.
        /// </summary>
        public BraraLinResponseGetCompaniesEVW getCompaniesListEVW(int companyID, ref string errorT)
        {
            if (typeDB == 1) return getCompaniesListEVWCE(companyID, ref errorT);
            else if (typeDB == 2) return getCompaniesListEVWSQL(companyID, ref errorT);

            OleDbConnection myAccessConnection = null;
            BraraLinResponseGetCompaniesEVW companiesR = new BraraLinResponseGetCompaniesEVW();
            List<int> idM = new List<int>();
            List<int> master0 = new List<int>();
            List<string> nameM = new List<string>();


            // Without loaded options the response carries the text "error" and no lists are
            // filled.
            if (ok != 1)
            {
                companiesR.error = "error";
                return companiesR;
            }
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    // Companies are read in Name order, so both the full list and the recursive
                    // subtree keep alphabetical order at each level.
                    string myQuery = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myAccessConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        // The three lists are filled together and stay index-aligned. A blank
                        // master_companyID goes through myIntParse like the other fields.
                        idM.Add(myIntParse(myReader["companyID"].ToString()));
                        master0.Add(myIntParse(myReader["master_companyID"].ToString()));
                        nameM.Add(myReader["Name"].ToString());

                    }
                    myReader.Close();
                    int i = 0;
                    for (i = 0; i < idM.Count; i++)
                    {
                        // A linear search for the requested ID. The break keeps i below idM.Count,
                        // and the check after the loop relies on that.
                        if (idM[i] == companyID)
                        {
                            // A master of 0 marks a top-level company, which gets the same list
                            // instances holding every company, not only its own descendants.
                            if (master0[i] == 0)
                            {
                                ;// ceci est une agence master
                                companiesR.id = idM;
                                companiesR.master = master0;
                                companiesR.name = nameM;
                                break;
                            }
                            else
                            {
                                // The response's own lists are passed by ref so the recursion
                                // appends straight into them, starting with the requested company
                                // itself.
                                getCompaniesList1(ref companiesR.id, ref companiesR.master, ref companiesR.name, i, idM, master0, nameM);
                                break;
                            }
                        }
                    }
                    // i reaches idM.Count only when no company matched companyID, including when
                    // the table is empty.
                    if (i >= idM.Count)
                    {
                        companiesR.error = "cannot find master company";
                    }
                }
            }
            catch (Exception x)
            {
                companiesR.error = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return companiesR;
        }

        /// <summary>
        /// Runs an admin command encoded as "type!payload" and returns its result text. ret stays
        /// "" when the prefix is missing, the type is unknown, or the chosen case fails; failures
        /// are reported through errorT.
        /// </summary>
        public string sendCommandDatabase(string mes, ref string errorT)
        {
            if (typeDB == 1) return sendCommandDatabaseCE(mes, ref errorT);
            else if (typeDB == 2) return sendCommandDatabaseSQL(mes, ref errorT);

            string ret = "";
            string temp = "";
            int type = 0;
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return ret;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    // A '!' at position 0 or no '!' at all does nothing and returns "". For
                    // example, "3!17" gives type 3 and payload "17".
                    int pos = mes.IndexOf('!');
                    if (pos != -1 && pos != 0)
                    {
                        temp = mes.Substring(0, pos);
                        mes = mes.Substring(pos + 1);
                        type = myIntParse(temp);
                        switch (type)
                        {
                            // Payload "master!name!password". The password is everything after the
                            // second '!', so it may itself contain '!'. A missing separator makes
                            // Substring throw, which lands in this case's catch. Success returns
                            // "ok:" followed by the new companyID read with @@Identity.
                            case 1:
                                {
                                    try//Add Company
                                    {
                                        pos = mes.IndexOf('!');
                                        temp = mes.Substring(0, pos);
                                        mes = mes.Substring(pos + 1);
                                        int master = myIntParse(temp);
                                        pos = mes.IndexOf('!');
                                        string name1 = mes.Substring(0, pos);
                                        string pass = mes.Substring(pos + 1);
                                        OleDbCommand myCommand = new OleDbCommand("INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (?, ?,'" + master + "');");
                                        myCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = name1;
                                        myCommand.Parameters.Add("@password", OleDbType.Char, 50).Value = pass;
                                        myCommand.Connection = myAccessConnection;
                                        myCommand.ExecuteNonQuery();
                                        string strSQL = "Select @@Identity";
                                        myCommand.CommandText = strSQL;
                                        int lastid = (int)myCommand.ExecuteScalar();
                                        myCommand.Dispose();
                                        ret = "ok:" + lastid;
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Payload "id!name!password" updates the name and password of one
                            // company. The success text echoes the query and both values.
                            case 2:
                                {
                                    try//Modify Company
                                    {
                                        pos = mes.IndexOf('!');
                                        temp = mes.Substring(0, pos);
                                        mes = mes.Substring(pos + 1);
                                        int id = myIntParse(temp);
                                        pos = mes.IndexOf('!');
                                        string name1 = mes.Substring(0, pos);
                                        string pass = mes.Substring(pos + 1);
                                        string myQuery = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + id + ");";
                                        ret = myQuery;
                                        OleDbCommand myCommand = new OleDbCommand(myQuery);
                                        // The two parameters are bound by position, so they must
                                        // stay in the same order as the two question marks in the
                                        // query.
                                        myCommand.Parameters.AddWithValue("@Name", name1);
                                        myCommand.Parameters.AddWithValue("@password", pass);
                                        myCommand.Connection = myAccessConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                        ret = "ok myQuery:" + myQuery + " name:" + name1 + " password:" + pass;
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Payload is a single company ID. Only the Companies row is deleted;
                            // Computers rows with that company_ID are left as they are.
                            case 3:
                                {
                                    try//Del Company
                                    {
                                        OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Companies WHERE ((Companies.companyID)=" + myIntParse(mes) + ");");
                                        myCommand.Connection = myAccessConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                        ret = "ok";
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Payload is either one ID or a comma-separated list. For example,
                            // "5,8" deletes 5 and then 8, and a trailing comma as in "5," stops
                            // after 5 because the remainder becomes empty. Each delete runs on its
                            // own, so a failure midway keeps the earlier deletes and leaves ret
                            // "".
                            case 4:
                                {
                                    try//Del PlayerPC
                                    {
                                        
                                        pos = mes.IndexOf(',');
                                        if (pos != -1)
                                        {
                                            while (mes != null && mes != "")
                                            {
                                                pos = mes.IndexOf(',');
                                                string id;
                                                if (pos == -1)
                                                {
                                                    id = mes;
                                                    mes = null;
                                                }
                                                else
                                                {
                                                    id = mes.Substring(0, pos);
                                                    mes = mes.Substring(pos + 1);
                                                }
                                                OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Computers WHERE ((Computers.counterID)=" + myIntParse(id) + ");");
                                                myCommand.Connection = myAccessConnection;
                                                myCommand.ExecuteNonQuery();
                                                myCommand.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Computers WHERE ((Computers.counterID)=" + myIntParse(mes) + ");");
                                            myCommand.Connection = myAccessConnection;
                                            myCommand.ExecuteNonQuery();
                                            myCommand.Dispose();
                                        }
                                        
                                        ret = "ok";
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Payload is a company ID. The reply is "com:5!" followed by that
                            // company's password, or an error text that includes the query when
                            // the ID is unknown.
                            case 5:
                                {
                                    try//Get Pass for companyID
                                    {
                                        int myInt2 = myIntParse(mes);
                                        string url = "SELECT * FROM Companies WHERE (Companies.companyID)=" + myInt2 + ";";
                                        OleDbCommand myCommand = new OleDbCommand(url);
                                        myCommand.Connection = myAccessConnection;
                                        OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                        if (myReader.Read())
                                        {
                                            ret = "com:5!" + myReader["password"].ToString();
                                        }
                                        else
                                        {
                                            ret = "com:5!error:id not found in database (" + url + ")";
                                        }
                                        myReader.Close();
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // The payload is ignored; every Computers row with company_ID 0 is
                            // deleted.
                            case 6:
                                {
                                    try//Del PlayerPC
                                    {
                                        OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Computers WHERE ((Computers.company_ID)=" + 0 + ");");
                                        myCommand.Connection = myAccessConnection;
                                        myCommand.ExecuteNonQuery();
                                        myCommand.Dispose();
                                        ret = "ok";
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Same list parsing as case 4, but it deletes Customers rows by their
                            // compteur column.
                            case 7:
                                {
                                    try//Del Customer
                                    {
                                        pos = mes.IndexOf(',');
                                        if (pos != -1)
                                        {
                                            while (mes != null && mes != "")
                                            {
                                                pos = mes.IndexOf(',');
                                                string id;
                                                if (pos == -1)
                                                {
                                                    id = mes;
                                                    mes = null;
                                                }
                                                else
                                                {
                                                    id = mes.Substring(0, pos);
                                                    mes = mes.Substring(pos + 1);
                                                }
                                                OleDbCommand myCommand = new OleDbCommand("DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(id) + ");");
                                                myCommand.Connection = myAccessConnection;
                                                myCommand.ExecuteNonQuery();
                                                myCommand.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            OleDbCommand myCommand = new OleDbCommand("DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(mes) + ");");
                                            myCommand.Connection = myAccessConnection;
                                            myCommand.ExecuteNonQuery();
                                            myCommand.Dispose();
                                        }
                                        ret = "ok";
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                            // Payload is a device name. The reply says whether any Computers row
                            // of any type has that name.
                            case 8:
                                {
                                    try//is PlayerPC already in database
                                    {
                                        string myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=?;";
                                        OleDbCommand myCommand = new OleDbCommand(myQuery);
                                        myCommand.Parameters.AddWithValue("@PCName", mes ?? "");
                                        myCommand.Connection = myAccessConnection;
                                        OleDbDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                        if (myReader.Read())
                                        {
                                            ret = "com:8!found";
                                        }
                                        else
                                        {

                                            ret = "com:8!not found";
                                        }
                                        myReader.Close();
                                    }
                                    catch (Exception x)
                                    {
                                        errorT = x.Message;
                                    }
                                }
                                break;
                        }

                    }

                }


            }
            catch (Exception x)
            {
                errorT = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects device rows for each company ID in turn, ordered by PCName within each company.
        /// An empty array gives an empty list, and a duplicated ID adds its rows twice. On an
        /// error, the rows gathered so far are still returned along with errorT.
        /// </summary>
        public List<BraraLinResponseComputersEVW> getPlayerPCList1(int[] companyIDs, ref string errorT)
        {
            if (typeDB == 1) return getPlayerPCList1CE(companyIDs, ref errorT);
            else if (typeDB == 2) return getPlayerPCList1SQL(companyIDs, ref errorT);
            List<BraraLinResponseComputersEVW> ts = new List<BraraLinResponseComputersEVW>();
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return ts;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();
                    foreach (int value in companyIDs)
                    {
                        string myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=" + value + ") ORDER BY Computers.PCName;";
                        OleDbCommand myCommand = new OleDbCommand(myQuery);
                        myCommand.Connection = myAccessConnection;
                        // The reader is opened without CloseConnection so the connection stays
                        // open for the next company ID; the reader is closed at the end of each
                        // pass.
                        OleDbDataReader myReader = myCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            // Fills a new object per row, using the same column order and null
                            // handling as findPlayerPC.
                            BraraLinResponseComputersEVW t1 = new BraraLinResponseComputersEVW();
                            //entête
                            if (!myReader.IsDBNull(0))
                                t1.counterID = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1))
                                t1.PCName = myReader.GetString(1);
                            if (!myReader.IsDBNull(2))
                                t1.machineCode = myReader.GetString(2);
                            if (!myReader.IsDBNull(3))
                                t1.type = myReader.GetInt32(3);
                            if (!myReader.IsDBNull(4))
                                t1.company_ID = myReader.GetInt32(4);

                            if (!myReader.IsDBNull(5))
                                t1.Description = myReader.GetString(5);
                            if (!myReader.IsDBNull(6))
                                t1.MaintenanceType = myReader.GetInt32(6);
                            if (!myReader.IsDBNull(7))
                                t1.MaintenanceLogin = myReader.GetString(7);
                            if (!myReader.IsDBNull(8))
                                t1.MaintenancePassword = myReader.GetString(8);
                            if (!myReader.IsDBNull(9))
                                t1.MaintenanceName = myReader.GetString(9);
                            if (!myReader.IsDBNull(10))
                                t1.S1 = myReader.GetString(10);
                            if (!myReader.IsDBNull(11))
                                t1.S2 = myReader.GetString(11);
                            if (!myReader.IsDBNull(12))
                                t1.S3 = myReader.GetString(12);
                            if (!myReader.IsDBNull(13))
                                t1.S4 = myReader.GetString(13);
                            if (!myReader.IsDBNull(14))
                                t1.S5 = myReader.GetString(14);
                            if (!myReader.IsDBNull(15))
                                t1.S6 = myReader.GetString(15);
                            if (!myReader.IsDBNull(16))
                                t1.level = myReader.GetInt32(16);
                            ts.Add(t1);
                        }

                        myReader.Close();
                    }
                }
            }
            catch (Exception x)
            {
                errorT = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return ts;
        }

        /// <summary>
        /// Returns the device with the given counterID, or null when options are not loaded, no row
        /// matches, or an error occurs (in which case errorT is set).
        /// </summary>
        public BraraLinResponseComputersEVW getPlayerPC(int ID, ref string errorT)
        {
            if (typeDB == 1) return getPlayerPCCE(ID, ref errorT);
            else if (typeDB == 2) return getPlayerPCSQL(ID, ref errorT);
            BraraLinResponseComputersEVW t1 = null;

            OleDbConnection myAccessConnection = null;
            if (ok != 1) return t1;
            try
            {
                myAccessConnection = new OleDbConnection(myConnectionString);
                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    string myQuery = "SELECT * FROM Computers WHERE (Computers.counterID=" + ID + ") ;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myAccessConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Uses the same positional mapping as the other readers. Because this is a
                        // loop, if several rows matched, the last one read would be the one
                        // returned.
                        t1 = new BraraLinResponseComputersEVW();
                        //entête
                        if (!myReader.IsDBNull(0))
                            t1.counterID = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            t1.PCName = myReader.GetString(1);
                        if (!myReader.IsDBNull(2))
                            t1.machineCode = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            t1.type = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            t1.company_ID = myReader.GetInt32(4);

                        if (!myReader.IsDBNull(5))
                            t1.Description = myReader.GetString(5);
                        if (!myReader.IsDBNull(6))
                            t1.MaintenanceType = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7))
                            t1.MaintenanceLogin = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            t1.MaintenancePassword = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            t1.MaintenanceName = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            t1.S1 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11))
                            t1.S2 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12))
                            t1.S3 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13))
                            t1.S4 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14))
                            t1.S5 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15))
                            t1.S6 = myReader.GetString(15);
                        if (!myReader.IsDBNull(16))
                            t1.level = myReader.GetInt32(16);
                    }

                    myReader.Close();
                }
            }
            catch (Exception x)
            {
                errorT = x.Message;
            }
            finally
            {
                if (myAccessConnection != null)
                {
                    if (myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
                }
            }
            return t1;
        }
    }
}
