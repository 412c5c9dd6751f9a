/*
 * Registers, looks up, changes and deletes player devices and companies in a SQL Server database
 * through ADO.NET, as one part of the partial class TVToolsEveryWhereDatabase. Each public method
 * opens its own SqlConnection from myConnectionString and returns early with an empty or default
 * result unless ok equals 1. Database failures are reported through a ref error string (or
 * t.error) instead of being thrown, and a finally block closes and disposes the connection.
 * findDeviceSQL finds a device by name, compares what it reports against the stored row, and
 * inserts a new Computers row while a player limit allows it. The read methods map the same
 * seventeen Computers columns by ordinal into TVToolsResponseComputersEVW, and
 * sendCommandDatabaseSQL parses '!'-separated text commands that create, change, query or delete
 * companies, computers and customers.
 */
using System.Data.SqlClient;
using System.Data;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Globalization;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Finds the Computers row for a device by name and returns its counterID as a string, or
        /// inserts a new row when nothing matches and the player limit allows it. Along the way it
        /// copies the stored Level into level, replaces scheduleLevel with a non-empty stored S1,
        /// and sets mustSetIP to true whenever a non-empty value from the caller differs from the
        /// stored one. mustSetIP is only ever set to true here, never back to false, so the caller
        /// must start it at false. Failures land in errorT rather than in exceptions.
        /// </summary>
        public string findDeviceSQL(int type, string name, string machineCode, string mac, string ipLocal, string freeSpace, ref string scheduleLevel, int myCompanyID, string ipC, ref bool mustSetIP, ref int level,string vars0, string vars1, string vars2, ref string errorT)
        {
            // Stays 0 unless a row is found or inserted, so a returned "0" means no device id was
            // obtained: ok was not 1, the insert was refused or failed, or an error occurred.
            int id = 0;
            // Declared outside the try so the finally block can close and dispose it on every
            // path.
            SqlConnection connection = null;

            // An empty machineCode is replaced by a fixed label chosen by type: 2 gives "Android",
            // 4 gives "Samsung" and 5 gives "HTML5", while any other type keeps the empty string.
            // These labels matter later, because a device carrying one of them is never rejected
            // for a machine code mismatch.
            if (machineCode == "")
            {
                switch(type)
                {
                    case 2:
                        {
                            machineCode = "Android";
                            break;
                        }
                    case 4:
                        {
                            machineCode = "Samsung";
                            break;
                        }
                    case 5:
                        {
                            machineCode = "HTML5";
                            break;
                        }
                }
            }
            // The check comes after the machineCode default but before any database work, so with
            // ok not 1 the method returns "0" without touching the database.
            if (ok != 1) return id.ToString();
            // Player limit applied when a new device would be inserted. It starts at 2 and may be
            // replaced by the second value extracted from the company's key.
            int nbrePlayersMax = 2;
            // A searchKey result of "0" skips extraction entirely, leaving the limit at 2.
            string searchKey_ = searchKey(myCompanyID, ref errorT);
            if (!(searchKey_ == "0"))
            {
                string arg1 = "";
                string arg2 = "";
                string arg3 = "";
                string arg4 = "";
                string arg5 = "";
                string arg6 = "";
                string arg7 = "";

                // Of the seven extracted values only arg2 is used. A parse failure is swallowed,
                // so the limit keeps its previous value.
                if (extraitMatru(searchKey_, ref arg1, ref arg2, ref arg3, ref arg4, ref arg5, ref arg6, ref arg7, ref errorT))
                {
                    try
                    {
                        nbrePlayersMax = myIntParse(arg2);
                    }
                    catch
                    {
                    }
                }
            }
            // Clamps the limit to at least 2. An extracted 5 stays 5, while 0, 1 or a negative
            // number becomes 2.
            if (nbrePlayersMax < 2) nbrePlayersMax = 2; //min 2 
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // Single quotes are doubled because the name is placed in the SQL text as a
                    // quoted literal. A name such as Hall's becomes Hall''s inside the query.
                    string name1 = name.Replace("'", "''");
                    // First lookup requires an exact match on PCName and type together. A device
                    // whose type changed, or whose name differs only in case, falls through to the
                    // company-wide search below.
                    string myQuery = "SELECT * FROM Computers WHERE (((Computers.PCName)='" + name1 + "') AND ((Computers.type)=" + type + "));";
                    SqlCommand dat = new SqlCommand(myQuery);
                    dat.Connection = connection;
                    // Values copied from the matched row. They start empty, so a column that
                    // cannot be read behaves as "nothing stored" in the comparisons below.
                    string computerMachineCodeSaved = "";
                    string S1 = "";
                    string S4 = "";
                    string S5 = "";
                    SqlDataReader dr = dat.ExecuteReader();
                    // Only the first returned row is used, even if several rows share this name
                    // and type.
                    if (dr.Read())
                    {
                        try
                        {
                            // counterID becomes the id returned to the caller.
                            id = myIntParse(dr["counterID"].ToString());
                            computerMachineCodeSaved = dr["machineCode"].ToString();
                            // Each optional column is read inside its own try, so an unreadable
                            // S1, S4 or S5 leaves only that value empty instead of aborting the
                            // lookup.
                            try
                            {
                                S1 = dr["S1"].ToString();
                            }
                            catch
                            {
                            }
                            if (S1 == null) S1 = "";
                            try
                            {
                                S4 = dr["S4"].ToString();
                            }
                            catch
                            {
                            }
                            if (S4 == null) S4 = "";
                            // Level is parsed strictly with Int32.Parse. An empty or non-numeric
                            // value throws, the exception is swallowed, and the caller's level is
                            // left unchanged.
                            string dbLevel = dr["Level"].ToString();
                            try
                            {
                                level = Int32.Parse(dbLevel);
                            }
                            catch
                            {
                            }

                            try
                            {
                                S5 = dr["S5"].ToString();
                            }
                            catch
                            {
                            }
                            if (S5 == null) S5 = "";

                            // The reader is closed here because a SqlConnection by default allows
                            // only one open data reader, and the possible UPDATE below runs on the
                            // same connection.
                            dr.Close();
                            dr.Dispose();
                        }
                        catch (Exception e)
                        {
                            // A failure while reading the row is recorded in errorT. That also
                            // skips the comparison and update block below, which only runs when
                            // errorT is empty.
                            errorT = "findDeviceCE: error in Parse " + e.Message;
                        }
                        // Rejects a name collision only when neither the incoming nor the saved
                        // machine code is one of the three fixed labels and the two codes differ.
                        // For example, incoming "A1" against saved "B2" is rejected. Incoming
                        // "Android" against saved "B2", or "A1" against saved "HTML5", passes.
                        if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" &&
                            machineCode != computerMachineCodeSaved && computerMachineCodeSaved != "Android" && computerMachineCodeSaved != "HTML5" && computerMachineCodeSaved != "Samsung")
                        {
                            errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                        }
                        // The update block runs only when errorT is null or empty, so a caller
                        // that passes in a non-empty errorT skips it as well.
                        if (errorT == null || errorT.Equals(""))
                        {
                            {
                                //mise a jour avec les données dans les champs S1 et S4 
                                string M_ipC = "";
                                // Field 4 of S4, as returned by getArgument, is compared with ipC.
                                // When S4 is empty, any non-empty ipC counts as a change.
                                if (S4 != null && S4 != "")
                                {
                                    M_ipC = getArgument(S4, 4);

                                    if (ipC != "" && M_ipC != ipC)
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
                                // Each following check compares one non-empty caller value with
                                // one field of S5 through getArgument: mac with field 1, freeSpace
                                // with field 2, ipLocal with field 3, and vars0, vars1 and vars2
                                // with fields 5, 6 and 7. An empty caller value never triggers
                                // mustSetIP, so leaving a value out does not count as a change.
                                string s0 = getArgument(S5, 1);
                                if (mac != "" && mac != s0)
                                {
                                    mustSetIP = true;
                                }
                                string s2 = getArgument(S5, 3);
                                if (ipLocal != "" && s2 != ipLocal)
                                {
                                    mustSetIP = true;
                                }
                                string s3 = getArgument(S5, 2);
                                if (freeSpace != "" && freeSpace != s3)
                                {
                                    mustSetIP = true;
                                }

                                s3 = getArgument(S5, 5);
                                if (vars0 != "" && vars0 != s3)
                                {
                                    mustSetIP = true;
                                }

                                s3 = getArgument(S5, 6);
                                if (vars1 != "" && vars1 != s3)
                                {
                                    mustSetIP = true;
                                }

                                s3 = getArgument(S5, 7);
                                if (vars2 != "" && vars2 != s3)
                                {
                                    mustSetIP = true;
                                }

                                // A non-empty stored S1 wins and is copied back into
                                // scheduleLevel. An empty stored S1 is instead filled from the
                                // caller's scheduleLevel, so the first value a device reports
                                // becomes the stored one.
                                if (S1 != null && S1 != "")
                                {
                                    if (S1 != scheduleLevel)
                                    {
                                        scheduleLevel = S1;
                                    }
                                }
                                else
                                {
                                    myQuery = "UPDATE Computers SET [S1]=@S1";
                                    myQuery += " WHERE (([counterID])=" + id + ");";
                                    dat = new SqlCommand(myQuery);
                                    // scheduleLevel is passed as a 255-character NVarChar
                                    // parameter, not spliced into the text, while id is
                                    // concatenated as an integer.
                                    dat.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                    dat.Connection = connection;
                                    dat.ExecuteNonQuery();
                                    dat.Dispose();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nothing matched by name and type. This reader must be closed before a
                        // second command can run on the connection.
                        dr.Close();
                        dr.Dispose();
                        bool notfound = true;
                        // Second lookup loads every computer of the caller's company in PCName
                        // order and compares names below without regard to case or type.
                        myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=" + myCompanyID + ") ORDER BY Computers.PCName;";
                        dat = new SqlCommand(myQuery);
                        dat.Connection = connection;
                        dr = dat.ExecuteReader();
                        while (dr.Read())
                        {
                            // Ordinal 1 is compared because the read methods in this file map it
                            // to PCName. The comparison is ordinal and case-insensitive, so
                            // "Lobby" matches a stored "LOBBY".
                            if (String.Compare(dr.GetString(1), name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // The rest of this block repeats the matched branch above for this
                                // row. Any change to one copy needs the same change in the other
                                // to keep both lookups consistent.
                                notfound = false;
                                try
                                {
                                    id = myIntParse(dr["counterID"].ToString());
                                    computerMachineCodeSaved = dr["machineCode"].ToString();
                                    try
                                    {
                                        S1 = dr["S1"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (S1 == null) S1 = "";
                                    try
                                    {
                                        S4 = dr["S4"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (S4 == null) S4 = "";
                                    string dbLevel = dr["Level"].ToString();
                                    try
                                    {
                                        level = Int32.Parse(dbLevel);
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        S5 = dr["S5"].ToString();
                                    }
                                    catch
                                    {
                                    }
                                    if (S5 == null) S5 = "";

                                    // Closed before the possible UPDATE below. After this the loop
                                    // never calls Read again, because every path out of this block
                                    // ends in a break.
                                    dr.Close();
                                    dr.Dispose();
                                }
                                catch (Exception e)
                                {
                                    errorT = "findDeviceCE: error in Parse " + e.Message;
                                }
                                // Same machine-code rule as in the matched branch: a clash is
                                // reported only between two different codes, neither of them a
                                // fixed label.
                                if (machineCode != "Samsung" && machineCode != "HTML5" && machineCode != "Android" &&
                                    machineCode != computerMachineCodeSaved && computerMachineCodeSaved != "Android" && computerMachineCodeSaved != "HTML5" && computerMachineCodeSaved != "Samsung")
                                {
                                    errorT = "findDeviceCE error: same device name, but not the same uniqueID in database. Cannot connect.";
                                }
                                if (errorT == null || errorT.Equals(""))
                                {
                                    {
                                        //mise a jour avec les données dans les champs S1 et S4 
                                        string M_ipC = "";
                                        if (S4 != null && S4 != "")
                                        {
                                            M_ipC = getArgument(S4, 4);

                                            if (ipC != "" && M_ipC != ipC)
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
                                        // Same S5 field positions as in the matched branch: 1 for
                                        // mac, 3 for ipLocal, 2 for freeSpace, then 5, 6 and 7 for
                                        // vars0, vars1 and vars2.
                                        string s0 = getArgument(S5, 1);
                                        if (mac != "" && mac != s0)
                                        {
                                            mustSetIP = true;
                                        }
                                        string s2 = getArgument(S5, 3);
                                        if (ipLocal != "" && s2 != ipLocal)
                                        {
                                            mustSetIP = true;
                                        }
                                        string s3 = getArgument(S5, 2);
                                        if (freeSpace != "" && freeSpace != s3)
                                        {
                                            mustSetIP = true;
                                        }
                                        s3 = getArgument(S5, 5);
                                        if (vars0 != "" && vars0 != s3)
                                        {
                                            mustSetIP = true;
                                        }

                                        s3 = getArgument(S5, 6);
                                        if (vars1 != "" && vars1 != s3)
                                        {
                                            mustSetIP = true;
                                        }

                                        s3 = getArgument(S5, 7);
                                        if (vars2 != "" && vars2 != s3)
                                        {
                                            mustSetIP = true;
                                        }

                                        if (S1 != null && S1 != "")
                                        {
                                            // Both breaks leave the while loop, so the S1 UPDATE
                                            // below is skipped whenever a stored S1 exists,
                                            // whether or not it differs from scheduleLevel.
                                            if (S1 == scheduleLevel) break;
                                            scheduleLevel = S1;
                                            break;
                                        }
                                        // Reached only when the stored S1 is empty: it is filled
                                        // from scheduleLevel, as in the matched branch.
                                        myQuery = "UPDATE Computers SET [S1]=@S1";
                                        myQuery += " WHERE (([counterID])=" + id + ");";
                                        dat = new SqlCommand(myQuery);
                                        dat.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                        dat.Connection = connection;
                                        dat.ExecuteNonQuery();
                                        dat.Dispose();
                                    }
                                }
                                // Stops at the first name match. With several case variants of one
                                // name in the company, only the first in PCName order is used.
                                break;
                            }
                        }
                        // Insert path, taken only when neither the name-and-type lookup nor the
                        // case-insensitive name search within the company found a row.
                        if (notfound)
                        {
                            // The reader is still open because the loop ended by running out of
                            // rows, so it must be closed before the count query.
                            dr.Close();
                            dr.Dispose();
                            int amount = 0;
                            // Counts rows of types 2, 4 and 5 across the whole table, not only the
                            // caller's company, and ignores rows of any other type.
                            myQuery = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5));";
                            try
                            {
                                dat = new SqlCommand(myQuery);
                                dat.Connection = connection;

                                // If the count fails, errorT is set but amount stays 0, so the
                                // limit check below passes and the insert is still attempted.
                                amount = System.Convert.ToInt32(dat.ExecuteScalar());
                                dat.Dispose();
                            }
                            catch (Exception e)
                            {
                                errorT = " findDeviceCE error getting number of device in Computers " + e.Message;
                            }
                            // Worked example: with a limit of 2 and 2 such devices already stored,
                            // 2 >= 2 refuses the insert and id stays 0. With 1 stored, the insert
                            // goes ahead.
                            if (amount >= nbrePlayersMax)
                            {
                                errorT = " findDeviceCE error inserting Device: too many android devices! (" + amount + "/" + nbrePlayersMax + ")";
                            }
                            else
                            {
                                // A new row holds only name, machine code, S1, type and company,
                                // so the caller is always told to send the rest.
                                mustSetIP = true;
                                // type and myCompanyID go into the text as quoted integers. Name,
                                // machine code and schedule level go in as parameters.
                                myQuery = "INSERT INTO Computers([PCName], [machineCode],[S1],[type],[company_ID]) VALUES (@PCName,@machineCode,@S1,'" + type + "','" + myCompanyID + "');";
                                dat = new SqlCommand(myQuery);
                                dat.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = name;
                                dat.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode;
                                dat.Parameters.Add("@S1", SqlDbType.NVarChar, 255).Value = scheduleLevel;
                                try
                                {
                                    dat.Connection = connection;
                                    dat.ExecuteNonQuery();
                                    // The same command object and connection are reused to read
                                    // @@Identity, the last identity value generated in this
                                    // session, which becomes the returned id.
                                    string myQuery2 = "Select @@Identity";
                                    dat.CommandText = myQuery2;
                                    id = System.Convert.ToInt32(dat.ExecuteScalar());

                                    dat.Dispose();
                                }
                                catch (Exception e)
                                {
                                    // A failed insert leaves id at 0, so the caller receives "0"
                                    // together with the reason in errorT.
                                    errorT = " findDeviceCE error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                errorT = "findDeviceCE " + e.Message;
            }
            finally
            {
                // Shared cleanup closes the connection if it is still open and disposes it on
                // every path, including errors thrown mid-way through the try.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
              }
            return id.ToString();
        }

        /// <summary>
        /// Loads the Computers row whose counterID equals id and whose machineCode equals
        /// machineCode into a new t and returns its PCName. The result is "" when ok is not 1, when
        /// no row matches (errorT then names the id and machine code), or when the PCName column is
        /// NULL. When no row matches, t keeps whatever the caller passed in.
        /// </summary>
        public string findPlayerPCSQL(int id, string machineCode, ref TVToolsResponseComputersEVW t, ref string errorT)
        {
            string r = "";
            SqlConnection connection = null;
            if (ok != 1) return r;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // Both conditions must hold, so a right counterID with a different machine
                    // code is treated as not found.
                    String myQuery = "SELECT * FROM Computers WHERE (((Computers.counterID)=" + id + ") AND ((Computers.machineCode)=@machineCode));";
                    SqlCommand dat = new SqlCommand(myQuery);
                    // A null machineCode is sent as "", which matches only rows storing an empty
                    // string, not rows where the column is NULL.
                    dat.Parameters.Add("@machineCode", SqlDbType.NVarChar, 255).Value = machineCode ?? "";
                    dat.Connection = connection;
                    // CloseConnection makes closing the reader close the connection as well. The
                    // finally block then finds it not open and only disposes it.
                    SqlDataReader dr = dat.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (dr.Read())
                    {
                      
                            t = new TVToolsResponseComputersEVW();
                            // Columns are read by ordinal 0 to 16 from SELECT *, so this mapping
                            // depends on the column order of the Computers table. Each NULL column
                            // leaves the matching field of t at its default.
                            if (!dr.IsDBNull(0))
                            {
                                t.counterID = dr.GetInt32(0);
                            }
                            if (!dr.IsDBNull(1))
                            {
                                t.PCName = dr.GetString(1);
                                // Only a non-NULL name becomes the return value. A row with a NULL
                                // PCName is found, yet the method still returns "".
                                r = t.PCName;
                            }
                            if (!dr.IsDBNull(2))
                            {
                                t.machineCode = dr.GetString(2);
                            }
                            if (!dr.IsDBNull(3))
                            {
                                t.type = dr.GetInt32(3);
                            }
                            if (!dr.IsDBNull(4))
                            {
                                t.company_ID = dr.GetInt32(4);
                            }
                            if (!dr.IsDBNull(5))
                            {
                                t.Description = dr.GetString(5);
                            }
                            if (!dr.IsDBNull(6))
                            {
                                t.MaintenanceType = dr.GetInt32(6);
                            }
                            if (!dr.IsDBNull(7))
                            {
                                t.MaintenanceLogin = dr.GetString(7);
                            }
                            if (!dr.IsDBNull(8))
                            {
                                t.MaintenancePassword = dr.GetString(8);
                            }
                            if (!dr.IsDBNull(9))
                            {
                                t.MaintenanceName = dr.GetString(9);
                            }
                            if (!dr.IsDBNull(10))
                            {
                                t.S1 = dr.GetString(10);
                            }
                            if (!dr.IsDBNull(11))
                            {
                                t.S2 = dr.GetString(11);
                            }
                            if (!dr.IsDBNull(12))
                            {
                                t.S3 = dr.GetString(12);
                            }
                            if (!dr.IsDBNull(13))
                            {
                                t.S4 = dr.GetString(13);
                            }
                            if (!dr.IsDBNull(14))
                            {
                                t.S5 = dr.GetString(14);
                            }
                            if (!dr.IsDBNull(15))
                            {
                                t.S6 = dr.GetString(15);
                            }
                            if (!dr.IsDBNull(16))
                            {
                                t.level = dr.GetInt32(16);
                            }
                    }
                    else
                    {
                        errorT = "cannot find PlayerPC in Database for id=" + id + " machineCode="+machineCode; 
                    }
                    // Runs on both the found and not-found paths, so the reader and, through
                    // CloseConnection, the connection are released before the finally block.
                    dr.Close();
                    dr.Dispose();
                }
            
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
              }
            return r;
        }

        /// <summary>
        /// Renames the computer with counterID id and moves it to myCompanyID, using two separate
        /// UPDATE statements on one connection. It always returns "", and failures show only in
        /// errorT. If the first UPDATE succeeds and the second fails, the new name stays while the
        /// company is unchanged.
        /// </summary>
        public string updatePlayerPCSQL(int id, string machineCode, string nameComplet, int myCompanyID, ref string errorT) 
        {
            string r = "";
            SqlConnection connection = null;
            if (ok != 1) return r;
            string name;
            // Only the text before the first '¤' is kept as the name. "Lobby¤extra" stores
            // "Lobby", and a name without '¤' is stored whole.
            int i = nameComplet.IndexOf('¤');
            if( i != -1 )
            {
                name = nameComplet.Substring(0, i);
            }
            else
            {
                name = nameComplet;
            }
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // Quotes are doubled for the same reason as in findDeviceSQL: the name is
                    // placed in the SQL text as a quoted literal.
                    string name1 = name.Replace("'", "''");
                    String myQuery = "UPDATE Computers SET PCName='" + name1 + "' WHERE ((Computers.counterID)=" + id  +");";
                    SqlCommand dat = new SqlCommand(myQuery);
                    dat.Connection = connection;
                    dat.ExecuteNonQuery();
                    dat.Dispose();
                    // The company ID is written as a quoted literal, matching the INSERT in
                    // findDeviceSQL.
                    myQuery = "UPDATE Computers SET company_ID='" + myCompanyID + "' WHERE ((Computers.counterID)=" + id + ");";
                    dat = new SqlCommand(myQuery);
                    dat.Connection = connection;
                    dat.ExecuteNonQuery();
                    dat.Dispose();
                   }

            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return r;
        }

        /// <summary>
        /// Reads every company, then returns either the full list or lists built by
        /// getCompaniesList1, depending on the master_companyID of the row for companyID. Results
        /// travel in t.id, t.master and t.name as parallel lists. Failures go to t.error, which is
        /// "error" when ok is not 1 and "cannot find master company" when companyID is absent.
        /// </summary>
        public TVToolsResponseGetCompaniesEVW getCompaniesListEVWSQL(int companyID, ref string errorT)
        {
            SqlConnection connection = null;
            TVToolsResponseGetCompaniesEVW t = new TVToolsResponseGetCompaniesEVW();
            // Parallel lists: index k of id, maitre and n describe the same Companies row, in Name
            // order.
            List<int> id = new List<int>();
            List<int> maitre = new List<int>();
            List<string> n = new List<string>();

            if (ok != 1) { t.error = "error"; return t; }
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // Every company is read regardless of companyID. The selection happens in
                    // memory below.
                    string myQuery = "SELECT * FROM Companies ORDER BY Companies.Name;";
                    SqlCommand dat = new SqlCommand(myQuery);
                    dat.Connection = connection;
                    SqlDataReader dr = dat.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    while (dr.Read())
                    {
                        id.Add(myIntParse(dr["companyID"].ToString()));
                        // The value read here decides the branch below: 0 hands back every
                        // company, while anything else goes through getCompaniesList1.
                        maitre.Add(myIntParse(dr["master_companyID"].ToString()));
                        n.Add(dr["Name"].ToString());
                    }
                    dr.Close();
                    dr.Dispose();

                    // search for the correct company
                    int c = 0;
                    // After the loop, c holds the index of the match because break leaves it
                    // there, or equals id.Count when nothing matched. The check at the end relies
                    // on this. With ids [3, 7, 9] and companyID 7, c stops at 1.
                    for (c = 0; c < id.Count; c++)
                    {
                        if (id[c] == companyID)
                        {
                            // The result shares the list objects built above rather than building
                            // new ones.
                            if (maitre[c] == 0)
                            {
                                t.id = id;
                                t.master = maitre;
                                t.name = n;
                            }
                            else
                            {
                                // getCompaniesList1 fills t's lists from the full lists, given the
                                // index c of the requested company.
                                getCompaniesList1(ref t.id, ref t.master, ref t.name, c, id, maitre, n);
                            }

                            break;
                        }
                    }
                    // True only when the loop ran to the end without a break, including the case
                    // of an empty Companies table.
                    if (c >= id.Count)
                    {
                        t.error = "cannot find master company";
                    }
                }
            }
            catch (Exception e)
            {
                t.error =  e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return t;
        }

        /// <summary>
        /// Runs one text command of the form number!arguments and returns its reply text. The reply
        /// is "" when ok is not 1, when the text has no '!' or starts with one, when the number is
        /// not a known command, or when the command failed before setting a reply. Each command has
        /// its own try block, so a failure there records its message in errorT and the connection
        /// is still closed by the outer finally.
        /// </summary>
        public string sendCommandDatabaseSQL(string mes, ref string errorT)
        {
            string res = "";
            string copy;
            int command = 0;
            SqlConnection connection = null;
            if (ok != 1) return res;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();




                    // pos 0 means an empty command number and -1 means no separator; both skip
                    // every command and return "". For "3!42", copy becomes "3" and mes becomes
                    // "42".
                    int pos = mes.IndexOf('!');
                    if (pos != -1 && pos != 0)
                    {
                        copy = mes.Substring(0, pos);
                        mes = mes.Substring(pos + 1);

                        // The number selects a case. Any value without a case leaves res at "".
                        command = myIntParse(copy);
                        switch (command)
                        {
                            case 1: //new company 
                                {
                                    // Format after the number: master!name!password. Everything
                                    // after the second '!' is the password, so the password may
                                    // itself contain '!'. For example "1!0!North!pw" inserts name
                                    // "North", password "pw" and master 0, and returns "ok:"
                                    // followed by the new companyID. A missing '!' makes IndexOf
                                    // return -1 and Substring throw, which is caught into errorT.
                                    try
                                    {
                                        pos = mes.IndexOf('!');
                                        copy = mes.Substring(0, pos);
                                        mes = mes.Substring(pos + 1);

                                        int master_companyID = myIntParse(copy);
                                        pos = mes.IndexOf('!');
                                        string name;
                                        string password;
                                        name = mes.Substring(0, pos);
                                        password = mes.Substring(pos + 1);
                                        string myQuery = "INSERT INTO Companies([Name], [password],[master_companyID]) VALUES (@Name,@password,'" + master_companyID + "');"; ;
                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                                        dat.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = password;
                                        dat.Connection = connection;
                                        dat.ExecuteNonQuery();
                                        // @@Identity read on the same connection gives the id of
                                        // the row just inserted.
                                        string myQuery2 = "Select @@Identity";
                                        dat.CommandText = myQuery2;
                                        int id = System.Convert.ToInt32(dat.ExecuteScalar());
                                        dat.Dispose();
                                        res = "ok:" + id;
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 2: //modify the company name 
                                {
                                    // Format: id!name!password, split the same way as command 1.
                                    // Both name and password of the company with that id are
                                    // replaced together.
                                    try
                                    {
                                        pos = mes.IndexOf('!');
                                        copy = mes.Substring(0, pos);
                                        mes = mes.Substring(pos + 1);
                                        int id = myIntParse(copy);
                                        pos = mes.IndexOf('!');
                                        string name;
                                        string password;
                                        name = mes.Substring(0, pos);
                                        password = mes.Substring(pos + 1);
                                        string myQuery = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=" + id + ");";
                                        // res already holds the query text here, so if the UPDATE
                                        // throws, the reply is that text while errorT carries the
                                        // exception message.
                                        res = myQuery;

                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = name;
                                        dat.Parameters.Add("@password", SqlDbType.NVarChar, 50).Value = password;
                                        dat.Connection = connection;

                                        dat.ExecuteNonQuery();
                                        dat.Dispose();
                                        // The success reply echoes the SQL text, the name and the
                                        // password.
                                        res = "ok myQuery:" + myQuery + " name:" + name + " password:" + password;
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 3: //delete company
                                {
                                    try
                                    {
                                        // Format: the whole remaining text is one companyID.
                                        string myQuery = "DELETE FROM Companies WHERE ((Companies.companyID)=" + myIntParse(mes) + ");";
                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Connection = connection;
                                        dat.ExecuteNonQuery();
                                        dat.Dispose();
                                        res = "ok";
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 4: //detele player PC
                                {
                                    try
                                    {
                                        // see if it is a list of counterID

                                        int pos1 = mes.IndexOf(',');
                                        // A comma switches to list mode: "4!12,15,20" deletes
                                        // counterIDs 12, 15 and 20 with one DELETE each, in order.
                                        // A trailing comma, as in "12,15,", ends the loop once mes
                                        // is empty. If one DELETE throws, the earlier ones have
                                        // already taken effect and the rest are skipped.
                                        if (pos1 != -1)
                                        {
                                            while (mes != null && mes != "")
                                            {
                                                pos1 = mes.IndexOf(',');
                                                string counterString;
                                                // The last element, with no comma after it, is taken
                                                // whole, and mes is set to null, which ends the
                                                // loop.
                                                if (pos1 == -1)
                                                {
                                                    counterString = mes;
                                                    mes = null;
                                                }
                                                else
                                                {
                                                    counterString = mes.Substring(0, pos1);
                                                    mes = mes.Substring(pos1 + 1);
                                                }

                                                string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=" + myIntParse(counterString) + ");";
                                                SqlCommand dat = new SqlCommand(myQuery);
                                                dat.Connection = connection;
                                                dat.ExecuteNonQuery();
                                                dat.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            string myQuery = "DELETE FROM Computers WHERE ((Computers.counterID)=" + myIntParse(mes) + ");";
                                            SqlCommand dat = new SqlCommand(myQuery);
                                            dat.Connection = connection;
                                            dat.ExecuteNonQuery();
                                            dat.Dispose();
                                        }
                                        res = "ok";
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 5: //get receptionPassword
                                {
                                    try
                                    {
                                        // Format: one companyID. The reply is "com:5!" followed by
                                        // that company's password column, or an error text that
                                        // includes the query when no row matches.
                                        int id = myIntParse(mes);
                                        string myQuery = "SELECT * FROM Companies WHERE (Companies.companyID)=" + id + ";";
                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Connection = connection;
                                        SqlDataReader dr = dat.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                                        if (dr.Read())
                                        {
                                            res = "com:5!" + dr["password"];
                                        }
                                        else
                                        {
                                            res = "com:5!error:id not found in database (" + myQuery + ")";
                                        }
                                        dr.Close();
                                        dr.Dispose();
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 6: //deleteUnassignedComputers
                                {
                                    try
                                    {

                                        // Deletes every computer whose company_ID is 0, whatever
                                        // its type or name.
                                        string myQuery = "DELETE FROM Computers WHERE ((Computers.company_ID)=" + 0 + ");";
                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Connection = connection;
                                        dat.ExecuteNonQuery();
                                        dat.Dispose();

                                        res = "ok";
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }
                            case 7: //delete customer
                                {
                                    try
                                    {
                                        // see if it is a list of counterID

                                        int pos1 = mes.IndexOf(',');
                                        // Same comma-list handling as command 4, applied to
                                        // Customers rows by their compteur column.
                                        if (pos1 != -1)
                                        {
                                            while (mes != null && mes != "")
                                            {
                                                pos1 = mes.IndexOf(',');
                                                string counterString;
                                                if (pos1 == -1)
                                                {
                                                    counterString = mes;
                                                    mes = null;
                                                }
                                                else
                                                {
                                                    counterString = mes.Substring(0, pos1);
                                                    mes = mes.Substring(pos1 + 1);
                                                }

                                                string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(counterString) + ");";
                                                SqlCommand dat = new SqlCommand(myQuery);
                                                dat.Connection = connection;
                                                dat.ExecuteNonQuery();
                                                dat.Dispose();
                                            }
                                        }
                                        else
                                        {
                                            string myQuery = "DELETE FROM Customers WHERE ((Customers.compteur)=" + myIntParse(mes) + ");";
                                            SqlCommand dat = new SqlCommand(myQuery);
                                            dat.Connection = connection;
                                            dat.ExecuteNonQuery();
                                            dat.Dispose();
                                        }
                                        res = "ok";
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }                            
                            case 8: //playerPCExists
                                {
                                    try
                                    {
                                        // Looks for an exact PCName across all companies, with the
                                        // name passed as a parameter. Only presence is reported,
                                        // as "com:8!found" or "com:8!not found".
                                        string myQuery = "SELECT * FROM Computers WHERE (Computers.PCName)=@PCName;";
                                        SqlCommand dat = new SqlCommand(myQuery);
                                        dat.Parameters.Add("@PCName", SqlDbType.NVarChar, 255).Value = mes;
                                        dat.Connection = connection;
                                        SqlDataReader dr = dat.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                                        if (dr.Read())
                                        {
                                            res = "com:8!found";
                                        }
                                        else
                                        {
                                            res = "com:8!not found";
                                        }
                                        dr.Close();
                                    }
                                    catch (Exception e)
                                    {
                                        errorT = e.Message;
                                    }
                                    break;
                                }                          
                                
                        }
                    }
                }
            }
                catch (Exception e)
                {
                    errorT = e.Message;
                }

                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                        connection.Dispose();
                    }
                }
            
            return res;
        }
    

        /// <summary>
        /// Returns every computer belonging to any of companyIDs, grouped in the order the IDs are
        /// given and sorted by PCName within each company. An ID listed twice yields its computers
        /// twice. An empty array gives an empty list, and a failure part-way returns the rows read
        /// so far with errorT set.
        /// </summary>
        public List<TVToolsResponseComputersEVW> getPlayerPCList1SQL(int[] companyIDs, ref string errorT)
        {
            List<TVToolsResponseComputersEVW> L = new List<TVToolsResponseComputersEVW>();

            SqlConnection connection = null;
            if (ok != 1) return L;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // All per-company queries share one connection, opened once before the loop.
                    foreach (int companyID in companyIDs)
                    {
                        String myQuery = "SELECT * FROM Computers WHERE (Computers.company_ID=" + companyID + ") ORDER BY Computers.PCName;";
                        SqlCommand dat = new SqlCommand(myQuery);
                        dat.Connection = connection;
                        // Without CloseConnection the connection stays open across iterations.
                        // Each reader is closed at the end of its iteration because the connection
                        // by default allows only one open reader at a time.
                        SqlDataReader dr = dat.ExecuteReader();
                        while (dr.Read())
                        {

                            // Same ordinal mapping as findPlayerPCSQL: columns 0 to 16 of the
                            // Computers table, with NULL columns left at their defaults.
                            TVToolsResponseComputersEVW t = new TVToolsResponseComputersEVW();
                            if (!dr.IsDBNull(0))
                            {
                                t.counterID = dr.GetInt32(0);
                            }
                            if (!dr.IsDBNull(1))
                            {
                                t.PCName = dr.GetString(1);
                            }
                            if (!dr.IsDBNull(2))
                            {
                                t.machineCode = dr.GetString(2);
                            }
                            if (!dr.IsDBNull(3))
                            {
                                t.type = dr.GetInt32(3);
                            }
                            if (!dr.IsDBNull(4))
                            {
                                t.company_ID = dr.GetInt32(4);
                            }
                            if (!dr.IsDBNull(5))
                            {
                                t.Description = dr.GetString(5);
                            }
                            if (!dr.IsDBNull(6))
                            {
                                t.MaintenanceType = dr.GetInt32(6);
                            }
                            if (!dr.IsDBNull(7))
                            {
                                t.MaintenanceLogin = dr.GetString(7);
                            }
                            if (!dr.IsDBNull(8))
                            {
                                t.MaintenancePassword = dr.GetString(8);
                            }
                            if (!dr.IsDBNull(9))
                            {
                                t.MaintenanceName = dr.GetString(9);
                            }
                            if (!dr.IsDBNull(10))
                            {
                                t.S1 = dr.GetString(10);
                            }
                            if (!dr.IsDBNull(11))
                            {
                                t.S2 = dr.GetString(11);
                            }
                            if (!dr.IsDBNull(12))
                            {
                                t.S3 = dr.GetString(12);
                            }
                            if (!dr.IsDBNull(13))
                            {
                                t.S4 = dr.GetString(13);
                            }
                            if (!dr.IsDBNull(14))
                            {
                                t.S5 = dr.GetString(14);
                            }
                            if (!dr.IsDBNull(15))
                            {
                                t.S6 = dr.GetString(15);
                            }
                            if (!dr.IsDBNull(16))
                            {
                                t.level = dr.GetInt32(16);
                            }
                            L.Add(t);
                        }
                        dr.Close();
                        dr.Dispose();
                    }
                }

            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return L;
        }

        /// <summary>
        /// Returns the Computers row with counterID ID, or null when ok is not 1, no row matches,
        /// or reading fails before the first row is mapped.
        /// </summary>
        public TVToolsResponseComputersEVW getPlayerPCSQL(int ID, ref string errorT)
        {
            TVToolsResponseComputersEVW t = null;

            SqlConnection connection = null;
            if (ok != 1) return t;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String myQuery = "SELECT * FROM Computers WHERE (Computers.counterID=" + ID + ") ;";
                    SqlCommand dat = new SqlCommand(myQuery);
                    dat.Connection = connection;
                    SqlDataReader dr = dat.ExecuteReader();
                    // The loop overwrites t on every row, so if several rows matched, the last one
                    // read would be returned.
                    while (dr.Read())
                    {
                        t = new TVToolsResponseComputersEVW();
                        if (!dr.IsDBNull(0))
                        {
                            t.counterID = dr.GetInt32(0);
                        }
                        if (!dr.IsDBNull(1))
                        {
                            t.PCName = dr.GetString(1);
                        }
                        if (!dr.IsDBNull(2))
                        {
                            t.machineCode = dr.GetString(2);
                        }
                        if (!dr.IsDBNull(3))
                        {
                            t.type = dr.GetInt32(3);
                        }
                        if (!dr.IsDBNull(4))
                        {
                            t.company_ID = dr.GetInt32(4);
                        }
                        if (!dr.IsDBNull(5))
                        {
                            t.Description = dr.GetString(5);
                        }
                        if (!dr.IsDBNull(6))
                        {
                            t.MaintenanceType = dr.GetInt32(6);
                        }
                        if (!dr.IsDBNull(7))
                        {
                            t.MaintenanceLogin = dr.GetString(7);
                        }
                        if (!dr.IsDBNull(8))
                        {
                            t.MaintenancePassword = dr.GetString(8);
                        }
                        if (!dr.IsDBNull(9))
                        {
                            t.MaintenanceName = dr.GetString(9);
                        }
                        if (!dr.IsDBNull(10))
                        {
                            t.S1 = dr.GetString(10);
                        }
                        if (!dr.IsDBNull(11))
                        {
                            t.S2 = dr.GetString(11);
                        }
                        if (!dr.IsDBNull(12))
                        {
                            t.S3 = dr.GetString(12);
                        }
                        if (!dr.IsDBNull(13))
                        {
                            t.S4 = dr.GetString(13);
                        }
                        if (!dr.IsDBNull(14))
                        {
                            t.S5 = dr.GetString(14);
                        }
                        if (!dr.IsDBNull(15))
                        {
                            t.S6 = dr.GetString(15);
                        }
                        if (!dr.IsDBNull(16))
                        {
                            t.level = dr.GetInt32(16);
                        }                            
                    }
                    dr.Close();
                    dr.Dispose();
                }

            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            return t;
        }

        /// <summary>
        /// Writes the current local time into the S3 column of the computer with counterID
        /// idComputer, appending ", Stop" when stop is true. Nothing is returned, and failures show
        /// only in errorT.
        /// </summary>
        public void metAJourDateDerniereActiviteSQL(int idComputer, bool stop, ref string errorT)
        {
            SqlConnection connection = null;

            if (ok != 1) return;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string myQuery = "UPDATE Computers SET [S3]=@S3";
                    myQuery += " WHERE (([counterID])=" + idComputer + ");";
                    SqlCommand dat = new SqlCommand(myQuery);
                    // DateTime.Now gives the machine's local time, not UTC.
                    System.DateTime dt = System.DateTime.Now;
                    // The fixed fr-FR culture and the pattern dd-MM-yyyy HH:mm give day-month-year
                    // with a 24-hour clock in 16 characters, independent of the machine's culture.
                    // With stop, the text grows to 22 characters.
                    CultureInfo ci = new CultureInfo("fr-FR");
                    string dateString = dt.ToString("dd-MM-yyyy HH:mm", ci);
                    if (stop) dateString += ", Stop";
                    // Parameter size is (length + 1) * 2: 34 for the 16-character form and 46 for
                    // the 22-character stop form, so the value always fits.
                    int stringLength = dateString.Length;
                    stringLength++;
                    dat.Parameters.Add("@S3", SqlDbType.NVarChar, (stringLength) * 2).Value = dateString;
                    dat.Connection = connection;
                    dat.ExecuteNonQuery();
                    dat.Dispose();
                    
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }
            return;
        }

    }
}
