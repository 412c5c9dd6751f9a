/*
 * Gives one OleDb table store for devices, companies and options, with one method per table task.
 * Each public method first checks typeDB: the value 1 routes to the method with the CE suffix and
 * 2 to the one with the SQL suffix. Any other value runs the OleDb code shown here. Most of these
 * OleDb paths return an empty or default result unless the ok field is 1, and chargeOptions is the
 * method that sets it. Each call opens its own connection from myConnectionString and closes it in
 * a finally block, and reports failures through the errorT reference instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using static QuaviZo.sources.TVToolsSharedFunctions;
using static QuaviZo.sources.TVToolsGetDesktops;
using static QuaviZo.sources.TVToolsProcessMessages;
using QuaviZo.sources;
using static QuaviZo.sources.TVToolsSharedFast;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Looks up a device row by name and type and returns its counterID as a string, or inserts
        /// a new row when none exists. Along the way it fills level, exchanges scheduleLevel with
        /// the stored S1 value, and sets mustSetIP when any reported detail differs from what is
        /// stored. It returns "0" when the lookup fails, when the insert is refused or fails, or
        /// when ok is not 1.
        /// </summary>
        public string findDevice(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel,
            int myCompanyID, string ipC, ref bool mustSetIP, ref int level,
            string vars0, string vars1, string vars2,
            ref string errorT)
        {

            // A null schedule is turned into "" so that the later comparisons and the S1 write
            // always work with a string.
            if (scheduleLevel == null) scheduleLevel = "";






            // Only typeDB values other than 1 and 2 fall through to the OleDb code below.
            if (typeDB == 1)
            {
                return findDeviceCE(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level,
            vars0, vars1, vars2, ref errorT);
            }
            else if (typeDB == 2)
            {
                return findDeviceSQL(type, name, machineCode, mac, ipLocal, freeSpace, ref scheduleLevel, myCompanyID, ipC, ref mustSetIP, ref level,
            vars0, vars1, vars2, ref errorT);
            }


            int id = 0;

            OleDbConnection myAccessConnection = null;

            // A caller that sends no machine code gets a fixed one from its type: 2 gives
            // "Android", 4 gives "Samsung" and 5 gives "HTML5". These same three strings are what
            // the identity check further down treats as shared, non-unique codes.
            if (machineCode == "")
            {
                switch (type)
                {
                    case 2: machineCode = "Android"; break;
                    case 4: machineCode = "Samsung"; break;
                    case 5: machineCode = "HTML5"; break;
                }
            }

            // The store is not ready until chargeOptions has set ok to 1; until then the result is
            // "0".
            if (ok != 1) return id.ToString();


            string varL = "";
            string varLGraphicsHardware = "";
            string varLBalanceSystem = "";
            string varLIP = "";
            string varLOS = "";
            string varLSerial = "";
            string varLHardware = "";
            // Limit on rows of types 2, 4 and 5 together. It keeps this default of 2 unless the
            // key lookup below yields a larger number.
            int myMaxAmountOfAndroids = 2;


            // A result of "0" from searchKey means no key was found for this company, so the
            // default limit of 2 stays.
            string rForMax = searchKey(myCompanyID, ref errorT);
            if (rForMax != "0")
            {
                // extraitMatru fills the varL… strings from the key, and only the second one,
                // varLGraphicsHardware, is used as the device limit. The other two strings passed
                // in appear only in the error text further down.
                bool resultMax = QuaviZo.sources.TVToolsGetDesktops.extraitMatru(rForMax, ref varL, ref varLGraphicsHardware, ref varLBalanceSystem, ref varLIP, ref varLOS, ref varLSerial, ref varLHardware, ref errorT);
                if (resultMax)
                {
                    try
                    {

                        // If parsing throws, the empty catch keeps the current limit.
                        myMaxAmountOfAndroids = myIntParse(varLGraphicsHardware);

                    }
                    catch
                    {

                    }
                }
            }

            // The limit is clamped so it is never below 2. For example, a parsed 0 or 1 becomes 2,
            // while 10 stays 10.
            if (myMaxAmountOfAndroids < 2) myMaxAmountOfAndroids = 2;




            try
            {


                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();


                    // A device is identified by its name together with its type, so the same name
                    // under another type is a separate row. The name is bound as the single
                    // positional parameter.
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + type + "));";

                    OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                    // A null name is sent as "", so the query then matches rows whose PCName is
                    // empty.
                    myAccessCommand.Parameters.AddWithValue("@PCName", name ?? "");
                    myAccessCommand.Connection = myAccessConnection;
                    string machineCodeT = "";
                    string schedule = "";
                    string ipT = "";
                    string spaceT = "";

                    OleDbDataReader reader = myAccessCommand.ExecuteReader();
                    // Only the first matching row is read.
                    if (reader.Read())
                    {
                        try
                        {
                            id = myIntParse(reader["counterID"].ToString());
                            machineCodeT = reader["machineCode"].ToString();

                            // S1, S4 and S5 are each read inside their own try block, so if one of
                            // these columns fails to read, its value just stays "".
                            try
                            {
                                schedule = reader["S1"].ToString();
                            }
                            catch
                            {

                            }
                            try
                            {
                                ipT = reader["S4"].ToString();
                            }
                            catch
                            {

                            }

                            if (ipT == null) ipT = "";
                            // If Level does not parse as an integer, the caller's level value is
                            // left as it was.
                            String levelS = reader["Level"].ToString();
                            try
                            {
                                level = int.Parse(levelS);
                            }
                            catch
                            {

                            }
                            try
                            {
                                spaceT = reader["S5"].ToString();
                            }
                            catch
                            {

                            }

                            if (spaceT == null) spaceT = "";


                            // The reader must be closed before the same connection can run the S1
                            // UPDATE below.
                            reader.Close();

                        }
                        catch (Exception ex)
                        {
                            // A parse failure here skips the reader.Close above and blocks all the
                            // comparisons below, because errorT is no longer empty.
                            errorT = "findDevice: error in Parse " + ex.Message;
                        }
                        // The stored machine code must match the caller's, unless either side uses
                        // one of the shared codes. For example, a caller with "ABC" against a
                        // stored "XYZ" gives an error, while a stored "HTML5" lets any caller code
                        // through.
                        if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android")
                        {
                            if (machineCode != machineCodeT && machineCodeT != "Android" && machineCodeT != "HTML5" && machineCodeT != "Android")
                            {
                                errorT = "findDevice error: same device name, but not the same uniqueID in database. Cannot connect.";
                            }
                        }
                        // The comparisons and the schedule sync only run when errorT is still
                        // empty. Any message already in errorT, including one set by searchKey or
                        // extraitMatru through the same reference, also skips this block.
                        if (errorT == null || errorT == "")
                        {


                            string ip1 = "";

                            // Position 4 of S4 holds the stored IP to compare with ipC. When
                            // nothing is stored, any non-empty ipC is enough to set mustSetIP.
                            if (ipT != null && ipT != "")
                            {
                                ip1 = getArgument(ipT, 4);

                                if (ipC != "" && ip1 != ipC)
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

                            // S5 holds several values, and getArgument picks one by position: 1 is
                            // compared with mac, 3 with ipLocal, 2 with freeSpace, and 5, 6 and 7
                            // with vars0, vars1 and vars2. An empty input is never treated as a
                            // change. For example, mac "" with a stored "aa" leaves mustSetIP
                            // alone.
                            string var3 = getArgument(spaceT, 1);

                            if (mac != "" && mac != var3)
                            {
                                mustSetIP = true;
                            }
                            string var4 = getArgument(spaceT, 3);

                            if (ipLocal != "" && var4 != ipLocal)
                            {
                                mustSetIP = true;
                            }
                            string var2 = getArgument(spaceT, 2);
                            if (freeSpace != "" && freeSpace != var2)
                            {
                                mustSetIP = true;
                            }

                            var2 = getArgument(spaceT, 5);
                            if (vars0 != "" && vars0 != var2)
                            {
                                mustSetIP = true;
                            }


                            var2 = getArgument(spaceT, 6);
                            if (vars1 != "" && vars1 != var2)
                            {

                                mustSetIP = true;
                            }
                            var2 = getArgument(spaceT, 7);
                            if (vars2 != "" && vars2 != var2)
                            {

                                mustSetIP = true;
                            }
                            // When S1 is already stored, that value wins and is handed back
                            // through scheduleLevel. Only an empty S1 is filled with the caller's
                            // value.
                            if (schedule != null && schedule != "")
                            {
                                if (schedule != scheduleLevel)
                                {
                                    scheduleLevel = schedule;
                                }
                            }
                            else
                            {
                                //update Schedule
                                myQuery = "UPDATE Computers SET [S1]=?";
                                // The row is targeted by the counterID read above. That value is
                                // still 0 if reading the row threw, but in that case errorT blocks
                                // this step anyway.
                                myQuery += " WHERE (([counterID])=" + id + ");";
                                myAccessCommand = new OleDbCommand(myQuery);
                                myAccessCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = scheduleLevel;
                                myAccessCommand.Connection = myAccessConnection;
                                myAccessCommand.ExecuteNonQuery();
                                myAccessCommand.Dispose();
                            }
                        }


                    }
                    else
                    {
                        // No row matched this name and type, so a new device is registered if the
                        // limit allows.
                        reader.Close();

                        // compteur 

                        int amountOfAndroids = 0;
                        // The count covers types 2, 4 and 5 in the whole table, across every
                        // company, not only in myCompanyID.
                        myQuery = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                        try
                        {
                            myAccessCommand = new OleDbCommand(myQuery);
                            myAccessCommand.Connection = myAccessConnection;
                            // Count returns an Int32 here, and the cast unboxes it. If the query
                            // or the cast fails, amountOfAndroids stays 0, so the check below does
                            // not block the insert, although errorT still holds the message.
                            amountOfAndroids = (int)myAccessCommand.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            errorT = " findDevice error getting number of device in Computers " + ex.Message;

                        }
                        // The check passes only while the count is below the limit. For example,
                        // with a limit of 2: a count of 1 allows an insert, and a count of 2 is
                        // rejected with id left at 0.
                        if (amountOfAndroids >= myMaxAmountOfAndroids)
                        {
                            errorT = " findDevice error inserting Device: too many android devices! (" + amountOfAndroids + "/" + myMaxAmountOfAndroids + ") var=" + varLGraphicsHardware + " var2=" + varLBalanceSystem + " var3=" + varLIP;
                        }
                        else
                        {
                            // A newly inserted device always gets mustSetIP, so the caller pushes
                            // its details into the new row.
                            mustSetIP = true;
                            // type and company_ID are written into the text as quoted literals,
                            // while name, machineCode and the schedule are bound to the three
                            // positional parameters in the order they are added.
                            myQuery = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (?, ?,?,'" + type + "','" + myCompanyID + "');";
                            myAccessCommand = new OleDbCommand(myQuery);
                            myAccessCommand.Parameters.Add("@PCName", OleDbType.Char, 50).Value = name;
                            myAccessCommand.Parameters.Add("@machineCode", OleDbType.Char, 50).Value = machineCode;
                            myAccessCommand.Parameters.Add("@S1", OleDbType.Char, 255).Value = scheduleLevel;
                            try
                            {
                                myAccessCommand.Connection = myAccessConnection;
                                myAccessCommand.ExecuteNonQuery();
                                // On the same open connection, @@Identity returns the AutoNumber
                                // created by the INSERT just above, which becomes the counterID
                                // returned to the caller.
                                string query1 = "Select @@Identity";
                                myAccessCommand.CommandText = query1;
                                id = (int)myAccessCommand.ExecuteScalar();
                                myAccessCommand.Dispose();
                            }
                            catch (Exception ex)
                            {
                                errorT = " findDevice error inserting Device: must be already inserted with a different company or different machine code error=" + ex.Message;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure to open the connection or run the first query ends up here, and id
                // keeps whatever value it had reached.
                errorT = "findDevice " + ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            // The id is returned as text: the found or new counterID, or "0".
            return id.ToString();

        }



        /// <summary>
        /// Loads the full device row whose counterID and machineCode both match. It copies the row
        /// into a new object assigned to t and returns its PCName. If nothing matches, t keeps what
        /// the caller passed, the result is "", and errorT says the row was not found.
        /// </summary>
        public string findPlayerPC(int id, string machineCode, ref QuaviZo.sources.TVToolsResponseComputersEVW t, ref string errorT)
        {
            if (typeDB == 1)
            {
                return findPlayerPCCE(id, machineCode, ref t, ref errorT);
            }
            else if (typeDB == 2)
            {
                return findPlayerPCSQL(id, machineCode, ref t, ref errorT);
            }
            string name = "";
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return name;



            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();


                    // The id is written into the SQL text, and the machine code is bound as the
                    // one positional parameter. A null code is sent as "".
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=?));";

                    OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    myAccessCommand.Connection = myAccessConnection;


                    // CloseConnection makes reader.Close also close the connection, and the
                    // finally block then sees it closed.
                    OleDbDataReader reader = myAccessCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (reader.Read())
                    {
                        t = new QuaviZo.sources.TVToolsResponseComputersEVW();
                        // Columns are read by position, 0 through 16. This assumes the Computers
                        // table keeps exactly this column order and these types, and a mismatch
                        // makes GetInt32 or GetString throw into the catch. Null columns leave the
                        // object's defaults.
                        if (!reader.IsDBNull(0)) t.counterID = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                        {
                            t.PCName = reader.GetString(1);
                            // Only a non-null PCName changes the returned name, so a row with a
                            // null name still returns "".
                            name = t.PCName;
                        }

                        if (!reader.IsDBNull(2)) t.machineCode = reader.GetString(2);
                        if (!reader.IsDBNull(3)) t.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) t.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) t.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) t.MaintenanceType = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) t.MaintenanceLogin = reader.GetString(7);
                        if (!reader.IsDBNull(8)) t.MaintenancePassword = reader.GetString(8);
                        if (!reader.IsDBNull(9)) t.MaintenanceName = reader.GetString(9);
                        if (!reader.IsDBNull(10)) t.S1 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) t.S2 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) t.S3 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) t.S4 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) t.S5 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) t.S6 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) t.level = reader.GetInt32(16);
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database1";
                    }



                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return name;
        }

        //******** 
        public string updatePlayerPC(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {

            if (typeDB == 1)
            {
                return updatePlayerPCCE(id, machineCode, nameComplet, myCompanyID, ref errorT);
            }
            else if (typeDB == 2)
            {
                return updatePlayerPCSQL(id, machineCode, nameComplet, myCompanyID, ref errorT);
            }
            string name = "";
            string nameOriginal = "";
            OleDbConnection myAccessConnection = null;
            if (ok != 1) return name;

            // Only the text before the first '¤' is stored as the name. For example, "Lobby¤x"
            // becomes "Lobby", and a name without '¤' is kept whole.
            int i = nameComplet.IndexOf('¤');
            if (i != -1)
            {
                nameOriginal = nameComplet.Substring(0, i);
            }
            else
            {
                nameOriginal = nameComplet;
            }


            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    //update name
                    string myQuery = "UPDATE Computers SET PCName=? WHERE ((Computers.counterID)=" + id + ");";

                    OleDbCommand myAccessCommand;

                    myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Parameters.AddWithValue("@PCName", nameOriginal);
                    myAccessCommand.Connection = myAccessConnection;

                    // The name UPDATE and the company UPDATE run as separate commands. If the
                    // second one fails, the rename has already been written.
                    myAccessCommand.ExecuteNonQuery();

                    myAccessCommand.Dispose();

                    //update company
                    myQuery = "UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");";
                    myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Connection = myAccessConnection;
                    myAccessCommand.ExecuteNonQuery();
                    myAccessCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return name;
        }


        //********
        public bool chargeOptions(ref string errorT)
        {

            if (typeDB == 1)
            {
                return chargeOptionsCE(ref errorT);
            }
            else if (typeDB == 2)
            {
                return chargeOptionsSQL(ref errorT);
            }

            // This local ok shadows the field; the field is set explicitly through this.ok below.
            bool ok = false;
            OleDbConnection myAccessConnection = null;
            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();


                    string myQuery = "SELECT * FROM mainOptions;";

                    OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Connection = myAccessConnection;


                    OleDbDataReader reader = myAccessCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    // amount holds the column count but is not used further.
                    int amount = reader.FieldCount;

                    if (reader.Read())
                    {
                        for (int u = 0; u < optionsNumber; u++)
                        {
                            // Column names are numbered from 1 while the arrays start at 0. For
                            // example, u = 0 reads bufSX1 into bufSX[0]. A missing column makes
                            // the indexer throw, which skips setting ok.
                            string var1 = "bufSX" + (u + 1);
                            // A database null comes back as DBNull rather than null, so it passes
                            // this test and is stored as "" through ToString.
                            if (reader[var1] != null)
                            {
                                bufSX[u] = reader[var1].ToString();
                            }
                            var1 = "bufVX" + (u + 1);
                            if (reader[var1] != null)
                            {
                                string t = reader[var1].ToString();
                                bufVX[u] = myIntParse(t);
                            }
                        }

                        this.ok = 1;
                        ok = true;
                    }


                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return ok;
        }

        //***********
        public void getCompaniesList1(ref List<int> id1, ref List<int> master1, ref List<string> name1, int num, List<int> id, List<int> master, List<string> name)
        {
            id1.Add(id[num]);
            master1.Add(master[num]);
            name1.Add(name[num]);

            // With a single company there can be no children, so the scan is skipped.
            if (id.Count > 1)
            {
                for (int i = 0; i < id.Count; i++)
                {
                    // The i != num test keeps a company that names itself as master from recursing
                    // into itself.
                    if (master[i] == id[num] && i != num)
                    {

                        getCompaniesList1(ref id1, ref master1, ref name1, i, id, master, name);

                    }
                }
            }
        }


        //***********
        public QuaviZo.sources.TVToolsResponseGetCompaniesEVW getCompaniesListEVW(int companyID, ref string errorT)
        {

            if (typeDB == 1)
            {
                return getCompaniesListEVWCE(companyID, ref errorT);
            }
            else if (typeDB == 2)
            {
                return getCompaniesListEVWSQL(companyID, ref errorT);
            }


            QuaviZo.sources.TVToolsResponseGetCompaniesEVW textToSend1 = new QuaviZo.sources.TVToolsResponseGetCompaniesEVW();
            List<int> id = new List<int>();
            List<int> master = new List<int>();
            List<string> name = new List<string>();

            OleDbConnection myAccessConnection = null;

            // Without loaded options the response carries "error" instead of lists.
            if (ok != 1)
            {
                textToSend1.error = "error";
                return textToSend1;
            }


            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();


                    string myQuery = "SELECT * FROM Companies ORDER BY Companies.Name;";

                    OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Connection = myAccessConnection;


                    OleDbDataReader reader = myAccessCommand.ExecuteReader(CommandBehavior.CloseConnection);


                    // The three lists are filled in parallel, so one index refers to the same
                    // company in each of them.
                    while (reader.Read())
                    {
                        id.Add(QuaviZo.sources.TVToolsSharedFast.myIntParse(reader["companyID"].ToString()));
                        master.Add(QuaviZo.sources.TVToolsSharedFast.myIntParse(reader["master_companyID"].ToString()));
                        name.Add(reader["Name"].ToString());

                    }

                    reader.Close();

                    int i = 0;
                    for (; i < id.Count; i++)
                    {
                        if (id[i] == companyID)
                        {
                            // A company with master 0 sees every company, so the whole lists are
                            // returned as they are.
                            if (master[i] == 0)
                            {
                                textToSend1.id = id;
                                textToSend1.master = master;
                                textToSend1.name = name;
                                break;
                            }
                            else
                            {
                                // Any other company gets only its own subtree, appended to the
                                // response's lists by getCompaniesList1 in depth-first order.
                                getCompaniesList1(ref textToSend1.id, ref textToSend1.master, ref textToSend1.name, i, id, master, name);



                                break;

                            }

                        }
                    }

                    // The loop stops early with break when it finds the id, so reaching the end of
                    // the list means companyID is missing.
                    if (i >= id.Count)
                    {
                        textToSend1.error = "cannot find master company";
                    }
                }
            }
            catch (Exception ex)
            {
                textToSend1.error = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return textToSend1;
        }



        /// <summary>
        /// Runs one admin command encoded as "&lt;number&gt;!&lt;arguments&gt;" and returns a short
        /// reply string. Failures go to errorT. An unknown number, a leading '!' or a message
        /// without any '!' does nothing and returns "".
        /// </summary>
        public string sendCommandDatabase(string mes, ref string errorT)
        {

            if (typeDB == 1)
            {
                return sendCommandDatabaseCE(mes, ref errorT);
            }
            else if (typeDB == 2)
            {
                return sendCommandDatabaseSQL(mes, ref errorT);
            }

            string name = "";
            string buf;
            int j;
            int @case;

            OleDbConnection myAccessConnection = null;
            if (ok != 1) return name;

            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    // j must be above 0 so the command number is not empty. For example, "3!17"
                    // gives the command 3 with the argument "17".
                    j = mes.IndexOf('!');
                    if (j != -1 && j != 0)
                    {
                        buf = mes.Substring(0, j);
                        mes = mes.Substring(j + 1);

                        @case = myIntParse(buf);

                        switch (@case)
                        {
                            // The arguments are "master!Name!Password". For example, "1!5!Shop!pw"
                            // inserts a company named "Shop" under master 5 and returns "ok:"
                            // followed by the new companyID. If a '!' is missing, Substring with
                            // -1 throws and the message goes to errorT.
                            case 1:  //nouvelle company
                                {
                                    try
                                    {
                                        string myQuery;
                                        j = mes.IndexOf('!');
                                        buf = mes.Substring(0, j);
                                        mes = mes.Substring(j + 1);
                                        int myCompanyID = myIntParse(buf);

                                        j = mes.IndexOf('!');
                                        string Name = mes.Substring(0, j);
                                        string Password = mes.Substring(j + 1);

                                        myQuery = "INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (?, ?,'" + myCompanyID + "');";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);

                                        myAccessCommand.Parameters.Add("@Name", OleDbType.Char, 50).Value = Name;
                                        myAccessCommand.Parameters.Add("@password", OleDbType.Char, 50).Value = Password;

                                        myAccessCommand.Connection = myAccessConnection;
                                        myAccessCommand.ExecuteNonQuery();

                                        // @@Identity on the same connection gives the AutoNumber
                                        // of the company row just inserted.
                                        string query1 = "Select @@Identity";
                                        myAccessCommand.CommandText = query1;
                                        int count = ((int)myAccessCommand.ExecuteScalar());

                                        myAccessCommand.Dispose();

                                        name = "ok:" + count;
                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;
                            // The arguments are "companyID!Name!Password". The row with that
                            // companyID gets the new name and password, bound to positional
                            // parameters in the order they are added.
                            case 2: //update company
                                {
                                    try
                                    {
                                        string myQuery;
                                        j = mes.IndexOf('!');
                                        buf = mes.Substring(0, j);
                                        mes = mes.Substring(j + 1);

                                        int myCompanyID = myIntParse(buf);

                                        j = mes.IndexOf('!');
                                        string Name = mes.Substring(0, j);
                                        string Password = mes.Substring(j + 1);


                                        myQuery = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + myCompanyID + ");";
                                        name = myQuery;
                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Parameters.AddWithValue("@Name", Name);
                                        myAccessCommand.Parameters.AddWithValue("@password", Password);
                                        myAccessCommand.Connection = myAccessConnection;
                                        myAccessCommand.ExecuteNonQuery();
                                        myAccessCommand.Dispose();

                                        // The reply starts with "ok" and also carries the query
                                        // text and both values.
                                        name = "ok myQuery:" + myQuery+" name:"+Name+" password:"+Password;

                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;
                            // The argument is a single companyID. Only that company row is
                            // deleted; its devices and sub-companies are left untouched here.
                            case 3:  //delete from companies
                                {

                                    try
                                    {
                                        int myCompanyID = myIntParse(mes);

                                        string myQuery;

                                        myQuery = "DELETE * FROM Companies WHERE ((Companies.companyID)=" + myCompanyID + ");";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Connection = myAccessConnection;
                                        myAccessCommand.ExecuteNonQuery();
                                        myAccessCommand.Dispose();
                                        name = "ok";
                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;
                            // The argument is one counterID or a comma-separated list. For
                            // example, "12,15" deletes 12 and then 15. A trailing comma leaves an
                            // empty string, which ends the loop.
                            case 4:
                                {   // delete from computers by id
                                    try
                                    {
                                        int j1 = mes.IndexOf(',');
                                        if (j1 != -1)
                                        {
                                            while (mes != null && mes != "")
                                            {
                                                j1 = mes.IndexOf(',');
                                                string x2;
                                                if (j1 == -1)
                                                {
                                                    x2 = mes;
                                                    mes = null;
                                                }
                                                else
                                                {
                                                    x2 = mes.Substring(0, j1);
                                                    mes = mes.Substring(j1 + 1);
                                                }

                                                // A failing delete in the middle of a list stops the
                                                // loop, so the ids before it stay deleted and the
                                                // reply is not "ok".
                                                int myComputerID = myIntParse(x2);

                                                string myQuery;
                                                myQuery = "DELETE * FROM Computers WHERE ((Computers.counterID)=" + myComputerID + ");";

                                                OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                                myAccessCommand.Connection = myAccessConnection;
                                                myAccessCommand.ExecuteNonQuery();
                                                myAccessCommand.Dispose();



                                            }
                                        }
                                        else
                                        {

                                            int myComputerID = myIntParse(mes);

                                            string myQuery;
                                            myQuery = "DELETE * FROM Computers WHERE ((Computers.counterID)=" + myComputerID + ");";

                                            OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                            myAccessCommand.Connection = myAccessConnection;
                                            myAccessCommand.ExecuteNonQuery();
                                            myAccessCommand.Dispose();

                                        }
                                        name = "ok";


                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }

                                break;
                            // The reply is "com:5!" followed by the stored password column of that
                            // company, or "com:5!error:" with the query text when no row matches.
                            case 5:
                                {   //exist in database by companyID


                                    try
                                    {
                                        int myCompanyID = myIntParse(mes);

                                        string myQuery;
                                        myQuery = "SELECT * FROM Companies WHERE (Companies.companyID)=" + myCompanyID + ";";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Connection = myAccessConnection;


                                        OleDbDataReader reader = myAccessCommand.ExecuteReader(CommandBehavior.CloseConnection);

                                        if (reader.Read())
                                        {

                                            //pass result

                                            name = "com:5!" + reader["password"].ToString();
                                        }
                                        else
                                        {
                                            name = "com:5!error:id not found in database (" + myQuery + ")";
                                        }

                                        reader.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;



                            // The arguments are ignored; this always deletes the devices whose
                            // company_ID is 0.
                            case 6:  //delete all computers for company default
                                {
                                    try
                                    {
                                        int myCompanyID = 0;

                                        string myQuery;

                                        myQuery = "DELETE * FROM Computers WHERE ((Computers.company_ID)=" + myCompanyID + ");";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Connection = myAccessConnection;
                                        myAccessCommand.ExecuteNonQuery();
                                        myAccessCommand.Dispose();
                                        name = "ok";
                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;



                            // Works like command 4, but deletes rows from Customers by compteur,
                            // using the same list format.
                            case 7:  //delete list of customers

                                try
                                {


                                    j = mes.IndexOf(',');
                                    if (j != -1)
                                    {
                                        while (mes != null && mes != "")
                                        {
                                            j = mes.IndexOf(',');
                                            string x2;
                                            if (j == -1)
                                            {
                                                x2 = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                x2 = mes.Substring(0, j);
                                                mes = mes.Substring(j + 1);
                                            }

                                            int myCompteur = myIntParse(x2);

                                            string myQuery;
                                            myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + myCompteur + ");";

                                            OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                            myAccessCommand.Connection = myAccessConnection;
                                            myAccessCommand.ExecuteNonQuery();
                                            myAccessCommand.Dispose();



                                        }
                                    }
                                    else
                                    {

                                        int myCompteur = myIntParse(mes);

                                        string myQuery;
                                        myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + myCompteur + ");";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Connection = myAccessConnection;
                                        myAccessCommand.ExecuteNonQuery();
                                        myAccessCommand.Dispose();

                                    }
                                    name = "ok";


                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }


                                break;

                            // Reports whether any device has this exact PCName, of any type or
                            // company, as "com:8!found" or "com:8!not found". The whole argument
                            // text is the name.
                            case 8:
                                {   //exist in database pcName
                                    try
                                    {

                                        string myQuery;
                                        myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=?;";

                                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                                        myAccessCommand.Parameters.AddWithValue("@PCName", mes);
                                        myAccessCommand.Connection = myAccessConnection;
                                        OleDbDataReader reader = myAccessCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                        if (reader.Read())
                                        {
                                            name = "com:8!found";
                                        }
                                        else
                                        {
                                            name = "com:8!not found";
                                        }

                                        reader.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        errorT = ex.Message;
                                    }
                                }
                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return name;
        }



        /// <summary>
        /// Returns the device rows for each company in companyIDs, in the array's order and by
        /// PCName within each company. The list is empty when ok is not 1. If a query fails, the
        /// list keeps the rows already read and errorT holds the message.
        /// </summary>
        public List<QuaviZo.sources.TVToolsResponseComputersEVW> getPlayerPCList1(int[] companyIDs, ref string errorT)
        {

            if (typeDB == 1)
            {
                return getPlayerPCList1CE(companyIDs, ref errorT);
            }
            else if (typeDB == 2)
            {
                return getPlayerPCList1SQL(companyIDs, ref errorT);
            }


            List<QuaviZo.sources.TVToolsResponseComputersEVW> textToSend1 = new List<QuaviZo.sources.TVToolsResponseComputersEVW>();

            OleDbConnection myAccessConnection = null;
            if (ok != 1) return textToSend1;



            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    // One connection serves every company, so each reader is opened without
                    // CloseConnection and closed at the end of its own pass.
                    foreach (int company_ID in companyIDs)
                    {

                        string myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=" + company_ID + ") ORDER BY Computers.PCName;";

                        OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                        myAccessCommand.Connection = myAccessConnection;


                        OleDbDataReader reader = myAccessCommand.ExecuteReader();


                        while (reader.Read())
                        {
                            QuaviZo.sources.TVToolsResponseComputersEVW t = new QuaviZo.sources.TVToolsResponseComputersEVW();
                            // The same positional mapping of columns 0 to 16 as in findPlayerPC,
                            // so it depends on the same column order.
                            if (!reader.IsDBNull(0)) t.counterID = reader.GetInt32(0);
                            if (!reader.IsDBNull(1)) t.PCName = reader.GetString(1);
                            if (!reader.IsDBNull(2)) t.machineCode = reader.GetString(2);
                            if (!reader.IsDBNull(3)) t.type = reader.GetInt32(3);
                            if (!reader.IsDBNull(4)) t.company_ID = reader.GetInt32(4);
                            if (!reader.IsDBNull(5)) t.Description = reader.GetString(5);
                            if (!reader.IsDBNull(6)) t.MaintenanceType = reader.GetInt32(6);
                            if (!reader.IsDBNull(7)) t.MaintenanceLogin = reader.GetString(7);
                            if (!reader.IsDBNull(8)) t.MaintenancePassword = reader.GetString(8);
                            if (!reader.IsDBNull(9)) t.MaintenanceName = reader.GetString(9);
                            if (!reader.IsDBNull(10)) t.S1 = reader.GetString(10);
                            if (!reader.IsDBNull(11)) t.S2 = reader.GetString(11);
                            if (!reader.IsDBNull(12)) t.S3 = reader.GetString(12);
                            if (!reader.IsDBNull(13)) t.S4 = reader.GetString(13);
                            if (!reader.IsDBNull(14)) t.S5 = reader.GetString(14);
                            if (!reader.IsDBNull(15)) t.S6 = reader.GetString(15);
                            if (!reader.IsDBNull(16)) t.level = reader.GetInt32(16);
                            textToSend1.Add(t);
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return textToSend1;
        }


        //****
        public QuaviZo.sources.TVToolsResponseComputersEVW getPlayerPC(int ID, ref string errorT)
        {

            if (typeDB == 1)
            {
                return getPlayerPCCE(ID, ref errorT);
            }
            else if (typeDB == 2)
            {
                return getPlayerPCSQL(ID, ref errorT);
            }

            QuaviZo.sources.TVToolsResponseComputersEVW textToSend1 = null;

            OleDbConnection myAccessConnection = null;
            if (ok != 1) return textToSend1;


            try
            {

                myAccessConnection = new OleDbConnection(myConnectionString);

                if (myAccessConnection != null)
                {
                    myAccessConnection.Open();

                    string myQuery = "SELECT * FROM Computers WHERE (Computers.counterID=" + ID + ") ;";

                    OleDbCommand myAccessCommand = new OleDbCommand(myQuery);
                    myAccessCommand.Connection = myAccessConnection;


                    OleDbDataReader reader = myAccessCommand.ExecuteReader();


                    // Every matching row replaces the previous object, so if several rows matched,
                    // the last one read would be returned.
                    while (reader.Read())
                    {
                        textToSend1 = new QuaviZo.sources.TVToolsResponseComputersEVW();
                        if (!reader.IsDBNull(0)) textToSend1.counterID = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) textToSend1.PCName = reader.GetString(1);
                        if (!reader.IsDBNull(2)) textToSend1.machineCode = reader.GetString(2);
                        if (!reader.IsDBNull(3)) textToSend1.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) textToSend1.company_ID = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) textToSend1.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) textToSend1.MaintenanceType = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) textToSend1.MaintenanceLogin = reader.GetString(7);
                        if (!reader.IsDBNull(8)) textToSend1.MaintenancePassword = reader.GetString(8);
                        if (!reader.IsDBNull(9)) textToSend1.MaintenanceName = reader.GetString(9);
                        if (!reader.IsDBNull(10)) textToSend1.S1 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) textToSend1.S2 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) textToSend1.S3 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) textToSend1.S4 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) textToSend1.S5 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) textToSend1.S6 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) textToSend1.level = reader.GetInt32(16);

                    }

                    // This reader was opened without CloseConnection, so the connection stays open
                    // here and is closed by the finally block.
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (myAccessConnection != null && myAccessConnection.State == System.Data.ConnectionState.Open) myAccessConnection.Close();
            }
            return textToSend1;
        }
    }
}
