/*
 * Reads and writes the Computers, Companies and Customers tables of a SQL Server Compact database
 * through SqlCeConnection. Each method opens its own connection from myConnectionString, runs its
 * commands, and closes and disposes that connection in a finally block, so no connection is shared
 * between calls. Failures do not throw to the caller: the exception message goes into the errorT
 * ref string, or into the error field of the companies result, and the method returns its default
 * value. Computer rows are mapped by column position 0 to 16 into BraraLinResponseComputersEVW, so
 * the physical column order of Computers must match those ordinals. sendCommandDatabaseCE adds a
 * small text protocol of '!'-separated commands for company and computer maintenance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using System.Globalization;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Looks up one computer whose counterID and machineCode both match, fills t from that row
        /// and returns its PCName. When no row matches, t is left as the caller passed it, errorT
        /// is set, and the result is "".
        /// </summary>
        public string findPlayerPCCE(int id, string machineCode, ref BraraLinResponseComputersEVW t, ref string errorT)
        {
            string outS = "";
            SqlCeConnection cnn = null;
            // When ok is not 1 this returns "" before any connection is made, and errorT is left
            // untouched.
            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // The id is an int, so concatenating it gives only digits. machineCode goes in
                    // as a parameter, and a null machineCode is sent as "".
                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Computers WHERE (((Computers.counterID)=" + id.ToString() +
                       ") AND ((Computers.machineCode)=@machineCode));");
                    cmd.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                    cmd.Connection = cnn;
                    // CloseConnection makes dr.Close() close the connection too, which is why the
                    // finally block checks State before calling Close.
                    SqlCeDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    // Only the first matching row is read. Any further rows that match are
                    // ignored.
                    if (dr.Read())
                    {
                        // Ordinal mapping for SELECT *: 0 counterID, 1 PCName, 2 machineCode, 3
                        // type, 4 company_ID, 5 Description, 6 to 9 the Maintenance fields, 10 to
                        // 15 S1 to S6, 16 level. A NULL column leaves that field at its default
                        // value.
                        t = new BraraLinResponseComputersEVW();
                        if (!dr.IsDBNull(0)) t.counterID = dr.GetInt32(0);
                        // outS is set only when PCName is not NULL. A found row with a NULL name
                        // therefore also returns "", and the two cases differ only in whether
                        // errorT was set.
                        if (!dr.IsDBNull(1)) { t.PCName = dr.GetString(1); outS = t.PCName; }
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
                    else errorT = "cannot find PlayerPC in Database";
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Reader and command failures land here. outS keeps whatever was assigned before
                // the failure.
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }

        /// <summary>
        /// Renames the computer with the given counterID and moves it to myCompanyID using two
        /// separate UPDATE statements. The result string is always "", so failures show up only in
        /// errorT.
        /// </summary>
        public string updatePlayerPCCE(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT)
        {
            string outS = "";
            SqlCeConnection cnn = null;
            if (ok != 1) return outS;
            string name; 
            // The stored name is the text before the first '¤'. For example, "Hall A¤x" is stored
            // as "Hall A", and a string with no '¤' is stored whole. This runs before the try, so
            // a null nameComplet throws to the caller instead of filling errorT.
            int cc = nameComplet.IndexOf('¤');
            if (cc != -1)
                name = nameComplet.Substring(0, cc);
            else name = nameComplet;

            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd;

                    // Single quotes are doubled so the name can sit inside a SQL string literal.
                    // For example, O'Neil becomes O''Neil.
                    string name2 = name.Replace("'", "''");
                    cmd = new SqlCeCommand("UPDATE Computers SET PCName='" + name2 +  "' WHERE ((Computers.counterID)=" + id.ToString() + ");");
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    // This is a separate statement with no transaction. If it fails after the
                    // first UPDATE succeeded, the new name stays in place and only errorT reports
                    // the failure. The company id is written as a quoted literal.
                    cmd = new SqlCeCommand("UPDATE Computers SET company_ID='" + myCompanyID.ToString() + "' WHERE ((Computers.counterID)=" + id.ToString() + ");");
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }


        /// <summary>
        /// Loads every company, ordered by Name, into three parallel lists (id, master, name) that
        /// share one index per row. It then finds companyID among them: a company whose master is 0
        /// gets the whole list, and any other company is passed on to getCompaniesList1 with its
        /// index. When ok is not 1 the result carries error "error" and no query runs.
        /// </summary>
        public BraraLinResponseGetCompaniesEVW getCompaniesListEVWCE(int companyID, ref string errorT)
        {
            SqlCeConnection cnn = null;

            BraraLinResponseGetCompaniesEVW outS = new BraraLinResponseGetCompaniesEVW();
            List<int> id = new List<int>();
            List<int> master = new List<int>();
            List<string> name = new List<string>();

            if (ok != 1) { outS.error = "error"; return outS; }

            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Companies ORDER BY Companies.Name;");
                    cmd.Connection = cnn;
                    SqlCeDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    while (dr.Read())
                    {
                        // Columns are read by name and turned into ints by myIntParse. All three
                        // lists get one entry per row, so position k refers to the same company in
                        // each.
                        id.Add(myIntParse(dr["companyID"].ToString()));
                        master.Add(myIntParse(dr["master_companyID"].ToString()));
                        name.Add(dr["Name"].ToString());
                    }
                    dr.Close();
                    dr.Dispose();

                    int i = 0;

                    for (i = 0; i < id.Count; i++)
                    {
                        if (id[i] == companyID)
                        {
                            if (master[i] == 0)
                            {
                                // The result points at these same list instances; nothing is
                                // copied.
                                outS.id = id;
                                outS.master = master;
                                outS.name = name;
                            }
                            else
                            {
                                getCompaniesList1(ref outS.id, ref outS.master, ref outS.name, i, id, master, name);

                            }
                            // The break leaves i at the matching index, so the check below passes.
                            // Without the break, i would always end equal to id.Count.
                            break;
                        }
                    }

                    // This is reached when the loop runs out. For example, with 3 companies and no
                    // match, i ends at 3 and the error is set. With no companies at all, i is 0,
                    // which equals Count, so the error is set as well.
                    if (i >= id.Count)
                    {
                        outS.error = "cannot find master company";
                    }


                }
            }
            catch (Exception ex)
            {
                outS.error = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }


        /// <summary>
        /// Runs one maintenance command written as "code!arguments", where code picks a case below.
        /// The result is a status text. It stays "" when the message has no '!', starts with '!',
        /// or has a code with no case. Each case has its own try, so a bad argument sets errorT
        /// without leaving the method early.
        /// </summary>
        public string sendCommandDatabaseCE(string mes, ref string errorT)
        {
            string outS = "";
            string par1;
            int par;
            int myIndex;
            int id;
            SqlCeConnection cnn = null;
            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    // A position of 0 would mean an empty code such as "!5". That message is
                    // rejected, as is one with no '!' at all.
                    int myIndex2 = mes.IndexOf('!');
                    if (myIndex2 != -1 && myIndex2 != 0)
                    {
                        par1 = mes.Substring(0, myIndex2);
                        mes = mes.Substring(myIndex2 + 1);
                        par = myIntParse(par1);
                        switch (par)
                        {
                            // Expected form is "1!master!name!password". For example,
                            // "1!0!Acme!pw" gives master 0, name "Acme" and password "pw". The
                            // password is everything after the second '!', so it may itself
                            // contain '!'. A missing '!' makes IndexOf return -1, and Substring
                            // then throws ArgumentOutOfRangeException into errorT.
                            case 1://add company
                                try
                                {
                                    myIndex = mes.IndexOf('!');
                                    par1 = mes.Substring(0, myIndex);
                                    mes = mes.Substring(myIndex + 1);
                                    int master = myIntParse(par1);

                                    myIndex = mes.IndexOf('!');
                                    string newName = mes.Substring(0, myIndex);
                                    string newPassword = mes.Substring(myIndex + 1);

                                    // Name and password are passed as NVarChar(50) parameters, and
                                    // the master id is embedded as a quoted literal.
                                    SqlCeCommand cmd = new SqlCeCommand("INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (?, ?,'" + master.ToString() + "');");
                                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = newName;
                                    cmd.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 50).Value = newPassword;
                                    cmd.Connection = cnn;
                                    cmd.ExecuteNonQuery();
                                    // The same command and open connection are reused so that
                                    // @@Identity returns the key generated by the INSERT just run.
                                    // The reply is "ok:" followed by that key, for example
                                    // "ok:12".
                                    string sSQL = "Select @@Identity";
                                    cmd.CommandText = sSQL;
                                    int resultID = Convert.ToInt32(cmd.ExecuteScalar());
                                    cmd.Dispose();

                                    outS = "ok:" + resultID.ToString();
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }
                                break;

                            // Expected form is "2!companyID!name!password", parsed the same way as
                            // case 1.
                            case 2://update company
                                try
                                {
                                    myIndex = mes.IndexOf('!');
                                    par1 = mes.Substring(0, myIndex);
                                    mes = mes.Substring(myIndex + 1);
                                    int updateID = myIntParse(par1);

                                    myIndex = mes.IndexOf('!');
                                    string newName = mes.Substring(0, myIndex);
                                    string newPassword = mes.Substring(myIndex+1);

                                    string myQuery = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=" + updateID.ToString() + ");";
                                    // outS holds the query text before execution. If
                                    // ExecuteNonQuery throws, that text is returned together with
                                    // the errorT message.
                                    outS = myQuery;

                                    SqlCeCommand cmd = new SqlCeCommand(myQuery);
                                    cmd.Parameters.AddWithValue("@Name", newName);
                                    cmd.Parameters.AddWithValue("@password", newPassword);
                                    cmd.Connection = cnn;
                                    cmd.ExecuteNonQuery();
                                    cmd.Dispose();

                                    outS = "ok myQuery:" + myQuery + " name:" + newName + " password:" + newPassword;

                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }
                                break;


                            // Expected form is "3!companyID". Everything after the code is parsed
                            // as the id.
                            case 3://delete company
                                try
                                {
                                    SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Companies WHERE ((Companies.companyID)=" + myIntParse(mes).ToString() + ");");
                                    cmd.Connection = cnn;
                                    cmd.ExecuteNonQuery();
                                    cmd.Dispose();

                                    outS =  "ok";
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }

                                break;

                            // Expected form is "4!id" or "4!id1,id2,...". Each listed computer is
                            // deleted by counterID with its own statement. If one statement fails,
                            // the deletes before it remain and the rest are skipped.
                            case 4://delete monitor(s)
                                try
                                {
                                    myIndex = mes.IndexOf(',');
                                    if (myIndex != -1)
                                    {
                                        // Trace for "4,9": the first pass takes "4" and leaves
                                        // "9"; the second pass finds no comma, takes "9" and sets
                                        // mes to null, which ends the loop. A trailing comma, as
                                        // in "4,9,", ends the loop on "".
                                        while (mes != null && mes != "")
                                        {
                                            myIndex = mes.IndexOf(',');
                                            if (myIndex == -1)
                                            {
                                                par1 = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                par1 = mes.Substring(0, myIndex);
                                                mes = mes.Substring(myIndex + 1);
                                            }
                                            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Computers WHERE ((Computers.counterID)=" + myIntParse(par1).ToString() + ");");
                                            cmd.Connection = cnn;
                                            cmd.ExecuteNonQuery();
                                            cmd.Dispose();

                                        }
                                    }
                                    else
                                    {
                                        SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Computers WHERE ((Computers.counterID)=" + myIntParse(mes).ToString() + ");");
                                        cmd.Connection = cnn;
                                        cmd.ExecuteNonQuery();
                                        cmd.Dispose();
                                    }
                                    outS = "ok";
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }

                                break;
                            // Expected form is "5!companyID". The reply is "com:5!" followed by
                            // the stored password, or "com:5!error:..." with the query text when
                            // no row has that id.
                            case 5://find company password
                                try
                                {
                                    id = myIntParse(mes);

                                    string myQuery5 = "SELECT * FROM Companies WHERE (Companies.companyID)=" +
                                        id.ToString() + ";";
                                    SqlCeCommand cmd = new SqlCeCommand(myQuery5);
                                    cmd.Connection = cnn;
                                    // CloseConnection closes the shared connection together with
                                    // the reader. This case is the last use of the connection in
                                    // this call.
                                    SqlCeDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                                    if (dr.Read())
                                    {
                                        outS = "com:5!" + dr["password"].ToString();
                                    }
                                    else
                                    {
                                        outS = "com:5!error:id not found in database (" + myQuery5 + ")";
                                    }
                                    dr.Close();
                                    dr.Dispose();
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }
                                break;

                            // Any text after the code is ignored. Every computer whose company_ID
                            // is 0 is deleted.
                            case 6://delete Free monitor
                                try
                                {
                                    SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Computers WHERE ((Computers.company_ID)=" + (0).ToString() + ");");
                                    cmd.Connection = cnn;
                                    cmd.ExecuteNonQuery();
                                    cmd.Dispose();

                                    outS = "ok";
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }
                                break;

                            // Same list handling as case 4, but rows are deleted from Customers by
                            // compteur.
                            case 7://delete customer(s)
                                try
                                {
                                    myIndex = mes.IndexOf(',');
                                    if (myIndex != -1)
                                    {
                                        while (mes != null && mes != "")
                                        {
                                            myIndex = mes.IndexOf(',');
                                            if (myIndex == -1)
                                            {
                                                par1 = mes;
                                                mes = null;
                                            }
                                            else
                                            {
                                                par1 = mes.Substring(0, myIndex);
                                                mes = mes.Substring(myIndex + 1);
                                            }
                                            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(par1).ToString() + ");");
                                            cmd.Connection = cnn;
                                            cmd.ExecuteNonQuery();
                                            cmd.Dispose();

                                        }
                                    }
                                    else
                                    {
                                        SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(mes).ToString() + ");");
                                        cmd.Connection = cnn;
                                        cmd.ExecuteNonQuery();
                                        cmd.Dispose();
                                    }
                                    outS = "ok";
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }

                                break;

                            // Expected form is "8!name". The reply is "com:8!found" when at least
                            // one computer has exactly that PCName, and "com:8!not found"
                            // otherwise.
                            case 8://query player list
                                try
                                {
                                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Computers WHERE (Computers.PCName)=@PCName;");
                                    cmd.Parameters.AddWithValue("@PCName", mes);
                                    cmd.Connection = cnn;
                                    SqlCeDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                                    if (dr.Read())
                                    {
                                        outS = "com:8!found";
                                    }
                                    else
                                    {
                                        outS = "com:8!not found";
                                    }
                                    dr.Close();
                                }
                                catch (Exception ex)
                                {
                                    errorT = ex.Message;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the cases reach here, such as Open throwing.
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }

        /// <summary>
        /// Returns the computers of each company in companyIDs, with one query per id on a single
        /// connection. Results are appended in the order of the array and sorted by PCName within
        /// each company. An empty array gives an empty list, and a repeated id adds its computers
        /// twice. If a query throws, the rows read so far are still returned and errorT holds the
        /// message.
        /// </summary>
        public List<BraraLinResponseComputersEVW> getPlayerPCList1CE(int[] companyIDs, ref string errorT)
        {
            List<BraraLinResponseComputersEVW> outS = new List<BraraLinResponseComputersEVW>();
            SqlCeConnection cnn = null;

            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    foreach (int companyID in companyIDs)
                    {
                        SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Computers WHERE (Computers.company_ID=" + companyID.ToString() + ") ORDER BY Computers.PCName;");
                        cmd.Connection = cnn;
                        // No CloseConnection here, because the connection must stay open for the
                        // next company's query. Each reader is closed before the loop moves on.
                        SqlCeDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            BraraLinResponseComputersEVW t = new BraraLinResponseComputersEVW();
                            // The ordinal mapping is the same as in findPlayerPCCE. NULL columns
                            // keep their default values.
                            if (!dr.IsDBNull(0)) t.counterID = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) t.PCName = dr.GetString(1);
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

                            outS.Add(t);
                        }
                        dr.Close();
                        dr.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }

        /// <summary>
        /// Returns the computer with counterID equal to ID, or null when no row matches or a
        /// failure occurs. errorT is set only in the failure case, so a null with no errorT means
        /// the id was not found.
        /// </summary>
        public BraraLinResponseComputersEVW getPlayerPCCE(int ID, ref string errorT)
        {
            BraraLinResponseComputersEVW outS = null;
            SqlCeConnection cnn = null;

            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Computers WHERE (Computers.counterID=" + ID.ToString() + ") ;");
                    cmd.Connection = cnn;
                    SqlCeDataReader dr = cmd.ExecuteReader();
                    // Each row read replaces outS, so if more than one row matched, the last one
                    // is returned.
                    while (dr.Read())
                    {
                        outS = new BraraLinResponseComputersEVW();
                        if (!dr.IsDBNull(0)) outS.counterID = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) outS.PCName = dr.GetString(1);
                        if (!dr.IsDBNull(2)) outS.machineCode = dr.GetString(2);
                        if (!dr.IsDBNull(3)) outS.type = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) outS.company_ID = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) outS.Description = dr.GetString(5);
                        if (!dr.IsDBNull(6)) outS.MaintenanceType = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) outS.MaintenanceLogin = dr.GetString(7);
                        if (!dr.IsDBNull(8)) outS.MaintenancePassword = dr.GetString(8);
                        if (!dr.IsDBNull(9)) outS.MaintenanceName = dr.GetString(9);
                        if (!dr.IsDBNull(10)) outS.S1 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) outS.S2 = dr.GetString(11);
                        if (!dr.IsDBNull(12)) outS.S3 = dr.GetString(12);
                        if (!dr.IsDBNull(13)) outS.S4 = dr.GetString(13);
                        if (!dr.IsDBNull(14)) outS.S5 = dr.GetString(14);
                        if (!dr.IsDBNull(15)) outS.S6 = dr.GetString(15);
                        if (!dr.IsDBNull(16)) outS.level = dr.GetInt32(16);

                    }
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }

        //--------------Version Scheduler-----------------
        public void metAJourDateDerniereActiviteCE (int idComputer, bool stop, ref string errorT)
        {
            // Writes the current local time into column S3 of the computer with counterID
            // idComputer, using the pattern "dd-MM-yyyy HH:mm" and appending ", Stop" when stop is
            // true. No value is returned. Errors appear only in errorT, and nothing is written
            // when ok is not 1.
            SqlCeConnection cnn = null;
            if (ok != 1) return;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd = new SqlCeCommand(
                        "UPDATE Computers SET " +
                        "[S3]=?" +
                        " WHERE (([counterID])=" + idComputer.ToString() + ");");

                    DateTime now = DateTime.Now;
                    // Formatting with the fixed fr-FR culture keeps the output independent of the
                    // machine's own culture settings.
                    CultureInfo frFR = new CultureInfo("fr-FR");

                    string strDate = now.ToString("dd-MM-yyyy HH:mm", frFR);
                    if (stop)
                    {
                        strDate = strDate + ", Stop";
                    }
                    // The parameter size is (length + 1) * 2. The plain stamp has 16 characters,
                    // giving 34; with ", Stop" it has 22, giving 46.
                    int lenString = strDate.Length;
                    lenString = lenString + 1;

                    cmd.Parameters.Add("@S3", System.Data.SqlDbType.NVarChar, (lenString) * 2).Value = strDate;
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return;
        }

        /// <summary>
        /// Sets Level to idLevel and S1 to leveName for the computer with counterID idComputer. The
        /// result is true once the UPDATE runs without throwing, even if no row has that counterID,
        /// because the affected row count is not checked.
        /// </summary>
        public bool saveComputerScheduleLevelCE(int idComputer, int idLevel, string leveName, ref string errorT)
        {
            SqlCeConnection cnn = null;
            bool outS = false;
            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd = new SqlCeCommand(
                        "UPDATE Computers SET " +
                        "[Level]='" + idLevel.ToString() + "'," +
                        "[S1]=?" +
                        " WHERE (([counterID])=" + idComputer.ToString() + ");");

                    // A null or empty name is stored as "" with a fixed parameter size of 255.
                    if (leveName == null || leveName == "")
                    {
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // For a non-empty name the size is (length + 1) * 2. For example,
                        // "Morning" has 7 characters, giving 16.
                        int lenString = leveName.Length;
                        lenString = lenString + 1;
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, (lenString) * 2).Value = leveName;
                    }
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    outS = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }

        /// <summary>
        /// Sets PCName for the computer with counterID idComputer and returns true once the UPDATE
        /// runs without throwing, whether or not any row matched.
        /// </summary>
        public bool saveComputerNameCE(int idComputer, string PCName, ref string errorT)
        {
            SqlCeConnection cnn = null;
            bool outS = false;
            if (ok != 1) return outS;
            try
            {
                cnn = new SqlCeConnection(myConnectionString);
                if (cnn != null)
                {
                    cnn.Open();

                    SqlCeCommand cmd = new SqlCeCommand(
                        "UPDATE Computers SET " +
                        "[PCName]=?" +
                        " WHERE (([counterID])=" + idComputer.ToString() + ");");

                    // A null PCName throws NullReferenceException here inside the try, so the
                    // method sets errorT and returns false. The size is (length + 1) * 2; for
                    // example, "Hall-2" gives 14.
                    int lenString = PCName.Length;
                    lenString = lenString + 1;
                    cmd.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, (lenString) * 2).Value = PCName;
                    cmd.Connection = cnn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    outS = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (cnn != null)
                {
                    if (cnn.State == System.Data.ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn.Dispose();
                }
            }
            return outS;
        }
    }
}
