/*
 * Reads and writes the Computers and Customers tables of a SQL Server Compact database for the
 * TVToolsEveryWhereDatabase class. Each method first checks the shared ok field and returns its
 * empty default unless it equals 1. It then opens its own SqlCeConnection from myConnectionString,
 * runs one or two commands, and closes and disposes the connection in a finally block. Text fields
 * travel as positional ? parameters, while integers, and dates in the customer methods, are pasted
 * into the SQL text. Exceptions raised inside the try blocks are caught: their message goes into
 * errorT and the return value shows how far the call got.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Updates one Computers row, matched on computer.counterID, with the maintenance type,
        /// level, maintenance login, password and name, and the six values S1 to S6. Returns true
        /// once the update runs without an exception. The number of affected rows is never checked,
        /// so a counterID that matches no row still gives true.
        /// </summary>
        public bool saveComputerCE(TVToolsResponseComputersEVW computer, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            // retour starts false and turns true only after ExecuteNonQuery returns, so every
            // early exit and every caught exception yields false.
            bool retour = false;

            // When ok is not 1 the method returns false at once and leaves errorT as it was. A
            // caller cannot read this case from errorT the way it can read a caught exception.
            if (ok != 1)
            {
                return retour;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // MaintenanceType and level are written into the statement text through
                    // ToString inside quotes, and counterID is written bare in the WHERE clause.
                    // The nine text columns use ? placeholders, which SQL Server Compact binds by
                    // position. The Parameters.Add calls below must therefore keep exactly this
                    // order: login, password, name, then S1 to S6.
                    string tkprq = "UPDATE Computers SET [MaintenanceType]='" + computer.MaintenanceType.ToString() +
                            "',[Level]='" + computer.level.ToString() +
                            "',[MaintenanceLogin]=?" +
                            ",[MaintenancePassword]=?" +
                            ",[MaintenanceName]=?" +
                            ",[S1]=?" +
                            ",[S2]=?" +
                            ",[S3]=?" +
                            ",[S4]=?" +
                            ",[S5]=?" +
                            ",[S6]=?" +
                        " WHERE (([counterID])=" + computer.counterID.ToString() + ");";

                    SqlCeCommand myCommand = new SqlCeCommand(tkprq);

                    //param MaintenanceLogin
                    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin == "")
                    { myCommand.Parameters.Add("@MaintenanceLogin", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // A null or empty value is sent as an empty string with size 255, so the
                        // column is set to '' rather than NULL. Otherwise the size is the length
                        // plus one, doubled. For example, a 10-character login gives (10 + 1) * 2
                        // = 22.
                        int lngJNhy = computer.MaintenanceLogin.Length;
                        lngJNhy += 1;
                        myCommand.Parameters.Add("@MaintenanceLogin", System.Data.SqlDbType.NVarChar, lngJNhy * 2).Value = computer.MaintenanceLogin;
                    }

                    //param MaintenancePassword
                    if (computer.MaintenancePassword == null || computer.MaintenancePassword == "")
                    { myCommand.Parameters.Add("@MaintenancePassword", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // Second placeholder. It uses the same empty-string substitution and
                        // (length + 1) * 2 sizing as the login.
                        int lngHVLY = computer.MaintenancePassword.Length;
                        lngHVLY += 1;
                        myCommand.Parameters.Add("@MaintenancePassword", System.Data.SqlDbType.NVarChar, lngHVLY * 2).Value = computer.MaintenancePassword;
                    }

                    //param MaintenanceName
                    if (computer.MaintenanceName == null || computer.MaintenanceName == "")
                    { myCommand.Parameters.Add("@MaintenanceName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // Third placeholder, MaintenanceName, sized the same way: an 8-character
                        // name gives (8 + 1) * 2 = 18.
                        int lngbcUD = computer.MaintenanceName.Length;
                        lngbcUD += 1;
                        myCommand.Parameters.Add("@MaintenanceName", System.Data.SqlDbType.NVarChar, lngbcUD * 2).Value = computer.MaintenanceName;
                    }

                    //param S1
                    if (computer.S1 == null || computer.S1 == "")
                    { myCommand.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // S1 to S6 fill placeholders four to nine in turn, each with the same
                        // empty-string and sizing rule.
                        int lngINsH = computer.S1.Length;
                        lngINsH += 1;
                        myCommand.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, lngINsH * 2).Value = computer.S1;
                    }

                    //param S2
                    if (computer.S2 == null || computer.S2 == "")
                    { myCommand.Parameters.Add("@S2", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngTezN = computer.S2.Length;
                        lngTezN += 1;
                        myCommand.Parameters.Add("@S2", System.Data.SqlDbType.NVarChar, lngTezN * 2).Value = computer.S2;
                    }

                    //param S3
                    if (computer.S3 == null || computer.S3 == "")
                    { myCommand.Parameters.Add("@S3", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngMPhO = computer.S3.Length;
                        lngMPhO += 1;
                        myCommand.Parameters.Add("@S3", System.Data.SqlDbType.NVarChar, lngMPhO * 2).Value = computer.S3;
                    }

                    //param S4
                    if (computer.S4 == null || computer.S4 == "")
                    { myCommand.Parameters.Add("@S4", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngYNPd = computer.S4.Length;
                        lngYNPd += 1;
                        myCommand.Parameters.Add("@S4", System.Data.SqlDbType.NVarChar, lngYNPd * 2).Value = computer.S4;
                    }

                    //param S5
                    if (computer.S5 == null || computer.S5 == "")
                    { myCommand.Parameters.Add("@S5", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngJKva = computer.S5.Length;
                        lngJKva += 1;
                        myCommand.Parameters.Add("@S5", System.Data.SqlDbType.NVarChar, lngJKva * 2).Value = computer.S5;
                    }

                    //param S6
                    if (computer.S6 == null || computer.S6 == "")
                    { myCommand.Parameters.Add("@S6", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // S6 is the ninth and last placeholder, the one just before the WHERE
                        // clause.
                        int lngNQbr = computer.S6.Length;
                        lngNQbr += 1;
                        myCommand.Parameters.Add("@S6", System.Data.SqlDbType.NVarChar, lngNQbr * 2).Value = computer.S6;
                    }

                    // The command was built without a connection, so it must be attached before it
                    // runs. The row count that ExecuteNonQuery returns is discarded.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Reached only when nothing above threw.
                    retour = true;
                }
            }
            catch (Exception Ex)
            {
                // Only the exception's message is kept. The method then falls through to the
                // finally block and returns false.
                errorT = Ex.Message;
            }
            finally
            {
                // The connection is closed only when it is open, because Open itself may have been
                // what threw. It is disposed in every case once created, so no connection outlives
                // the call.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }

            return retour;
        }

        /// <summary>
        /// Builds one '!'-separated string listing the computers of the given companies. Each
        /// listed computer adds three fields: its PCName, its counterID and the company ID it was
        /// queried under. When ok is 1, the string begins with the value held in bufVX[8]. For
        /// example, with bufVX[8] at 0 and company 2 holding one computer named A with counterID 5,
        /// the result is 60!A!5!2.
        /// </summary>
        public string getPlayerPCListCE(int[] companyIDs,ref string errorT)
        {
            string retour = "";

            SqlCeConnection myConnection = null;

            // Returns an empty string, without the bufVX[8] prefix, when ok is not 1.
            if (ok != 1)
            {
                return retour;
            }

            // A zero in bufVX[8] is replaced by 60 in the shared buffer itself. The change
            // therefore persists for later calls and for any other code reading bufVX, not only
            // for this result.
            if (bufVX[8]==0)
            {
                bufVX[8] = 60;
            }
            
            // The prefix is set before the try. Even when the database part fails, the caller gets
            // at least this value, with errorT holding the message.
            retour = bufVX[8].ToString();

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();


                    // Runs one SELECT per company ID on the same open connection. Companies appear
                    // in array order and, within a company, computers appear in PCName order. A
                    // duplicate ID lists that company's computers twice. An empty array returns
                    // only the prefix, and a null array throws inside the try and lands in errorT.
                    foreach (int companyID in companyIDs)
                    {

                        //Read the Computers
                        string strJAXT = "SELECT * FROM Computers WHERE (Computers.company_ID=" + companyID.ToString() + ") ORDER BY Computers.PCName;";

                        SqlCeCommand myCommand = new SqlCeCommand(strJAXT);
                        myCommand.Connection = myConnection;
                        SqlCeDataReader dtSetMyReader = myCommand.ExecuteReader();

                        while (dtSetMyReader.Read())
                        {
                            // Rows whose type column, read as text and parsed by myIntParse, gives
                            // 1 are left out of the list.
                            if (myIntParse(dtSetMyReader["type"].ToString()) != 1
                                && dtSetMyReader["PCName"] != null && dtSetMyReader["counterID"] != null)
                            {
                                retour = retour + "!" + dtSetMyReader["PCName"].ToString();
                                retour = retour + "!" + dtSetMyReader["counterID"].ToString();
                                retour = retour + "!" + companyID.ToString();
                            }
                        }


                        // Each company's reader is closed and disposed before the loop issues the
                        // next query on the same connection.
                        dtSetMyReader.Close();
                        dtSetMyReader.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure part-way keeps the entries already appended. The returned string may
                // stop after any company, with errorT telling the caller it is incomplete.
                errorT = Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }

            return retour;
        }

        /// <summary>
        /// Returns the Customers rows as TVToolsResponseCustomerEVW objects. A status of 0 returns
        /// every customer sorted by LastName. Any other value keeps only rows with that Status and
        /// sorts them by FirstName.
        /// </summary>
        public List<TVToolsResponseCustomerEVW> getCustomerListCE(int status, ref string errorT)
        {
            List<TVToolsResponseCustomerEVW> retour = new List<TVToolsResponseCustomerEVW>();

            SqlCeConnection myConnection = null;

            // When ok is not 1 the list comes back empty and errorT is left alone.
            if (ok != 1)
            {
                return retour;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    //Read the Customers
                    string strJAXT = "";

                    if (status == 0)
                    {
                        strJAXT = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    }
                    else
                    {
                        // status is an int, so the filter text is just its digits; 3 gives WHERE
                        // (Customers.Status=3).
                        strJAXT = "SELECT * FROM Customers WHERE (Customers.Status=" + status.ToString() + ") ORDER BY Customers.FirstName;";
                    }

                    SqlCeCommand myCommand = new SqlCeCommand(strJAXT);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader dtSetMyReader = myCommand.ExecuteReader();

                    while (dtSetMyReader.Read())
                    {
                        // One new object per row. Any DBNull column skips its assignment, so that
                        // property keeps whatever value a freshly constructed
                        // TVToolsResponseCustomerEVW holds.
                        TVToolsResponseCustomerEVW customer = new TVToolsResponseCustomerEVW();



                        // Columns are read by position 0 to 23 from SELECT *, so this mapping
                        // depends on the physical column order of the Customers table. Column 0 is
                        // the counter, 1 is Title, and so on through 23, kodiLanguage. Adding or
                        // reordering table columns shifts every field after the change, and a
                        // column whose type does not suit GetInt32, GetString or GetDateTime
                        // throws.
                        if (!dtSetMyReader.IsDBNull(0))
                        {
                            customer.counter = dtSetMyReader.GetInt32(0);
                        }
                        if (!dtSetMyReader.IsDBNull(1))
                        {
                            customer.Title = dtSetMyReader.GetInt32(1);
                        }

                        if (!dtSetMyReader.IsDBNull(2))
                        {
                            customer.FirstName = dtSetMyReader.GetString(2);
                        }
                        if (!dtSetMyReader.IsDBNull(3))
                        {
                            customer.LastName = dtSetMyReader.GetString(3);
                        }
                        if (!dtSetMyReader.IsDBNull(4))
                        {
                            customer.Address1 = dtSetMyReader.GetString(4);
                        }

                        if (!dtSetMyReader.IsDBNull(5))
                        {
                            customer.Address2 = dtSetMyReader.GetString(5);
                        }

                        if (!dtSetMyReader.IsDBNull(6))
                        {
                            customer.Town = dtSetMyReader.GetString(6);
                        }

                        if (!dtSetMyReader.IsDBNull(7))
                        {
                            customer.Zip = dtSetMyReader.GetString(7);
                        }

                        if (!dtSetMyReader.IsDBNull(8))
                        {
                            customer.State = dtSetMyReader.GetString(8);
                        }

                        if (!dtSetMyReader.IsDBNull(9))
                        {
                            customer.Country = dtSetMyReader.GetInt32(9);
                        }

                        if (!dtSetMyReader.IsDBNull(10))
                        {
                            customer.Language = dtSetMyReader.GetInt32(10);
                        }

                        if (!dtSetMyReader.IsDBNull(11))
                        {
                            customer.Location = dtSetMyReader.GetInt32(11);
                        }

                        if (!dtSetMyReader.IsDBNull(12))
                        {
                            customer.Tariff = dtSetMyReader.GetInt32(12);
                        }

                        if (!dtSetMyReader.IsDBNull(13))
                        {
                            customer.Status = dtSetMyReader.GetInt32(13);
                        }

                        if (!dtSetMyReader.IsDBNull(14))
                        {
                            customer.PIN = dtSetMyReader.GetString(14);
                        }

                        if (!dtSetMyReader.IsDBNull(15))
                        {
                            // Positions 15 and 16 are read as DateTime into RightStart and
                            // RightEnd. insertCustomerCE and saveCustomerCE write these two fields
                            // only when they hold a value.
                            customer.RightStart = dtSetMyReader.GetDateTime(15);
                        }

                        if (!dtSetMyReader.IsDBNull(16))
                        {
                            customer.RightEnd = dtSetMyReader.GetDateTime(16);
                        }

                        if (!dtSetMyReader.IsDBNull(17))
                        {
                            customer.LocationName = dtSetMyReader.GetString(17);
                        }

                        if (!dtSetMyReader.IsDBNull(18))
                        {
                            customer.TariffName = dtSetMyReader.GetString(18);
                        }

                        if (!dtSetMyReader.IsDBNull(19))
                        {
                            customer.customerGroup = dtSetMyReader.GetInt32(19);
                        }

                        if (!dtSetMyReader.IsDBNull(20))
                        {
                            customer.customerGroupName = dtSetMyReader.GetString(20);
                        }

                        if (!dtSetMyReader.IsDBNull(21))
                        {
                            customer.company = dtSetMyReader.GetInt32(21);
                        }
                        if (!dtSetMyReader.IsDBNull(22))
                        {
                            customer.companyName = dtSetMyReader.GetString(22);
                        }

                        if (!dtSetMyReader.IsDBNull(23))
                        {
                            customer.kodiLanguage = dtSetMyReader.GetInt32(23);
                        }

                        // The customer is added only after all 24 positions have been handled, so
                        // a throw mid-row drops that row entirely.
                        retour.Add(customer);

                    }

                    dtSetMyReader.Close();
                    dtSetMyReader.Dispose();

                }
            }
            catch (Exception Ex)
            {
                // An exception while reading returns the customers built so far, with errorT set.
                // A short list alone does not show that the table ran out of rows.
                errorT = Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }
            return retour;
        }

        public int insertCustomerCE(TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            int retour = 0;

            if (ok != 1)
            {
                return 0;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The column list and the VALUES list are built in two passes and must stay
                    // aligned item by item. There are twenty-one fixed columns, then RightStart
                    // and RightEnd, each only when it has a value.
                    string tkprq = "INSERT INTO Customers(" +
                            "[Title]" +
                            ",[FirstName]" +
                            ",[LastName]" +
                            ",[Address1]" +
                            ",[Address2]" +
                            ",[Town]" +
                            ",[Zip]" +
                            ",[State]" +
                            ",[Country]" +
                            ",[Language]" +
                            ",[Tariff]" +
                            ",[Status]" +
                            ",[PIN]" +
                            ",[Location]" +
                            ",[LocationName]" +
                            ",[TariffName]" +
                            ",[customerGroup]" +
                            ",[customerGroupName]" +
                            ",[company]" +
                            ",[companyName]" +
                            ",[kodiLanguage]";

                    // Each optional date column is named here, and its value is added further down
                    // under the same condition. Changing one test without the other leaves the
                    // column and value counts unequal. A date without a value is left out of the
                    // insert, so the database decides that column's content.
                    if (computer.RightStart != null)
                    {
                        tkprq = tkprq + ",[RightStart]";
                    }


                    if (computer.RightEnd != null)
                    {
                        tkprq = tkprq + ",[RightEnd]";
                    }

                    tkprq = tkprq + ") VALUES (";

                    // Integer fields are written as quoted text, so Title 2 becomes '2'. The seven
                    // ? placeholders that follow stand for FirstName, LastName, Address1,
                    // Address2, Town, Zip and State, in that order.
                    tkprq = tkprq + "'" + computer.Title.ToString() + "',";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "'" + computer.Country.ToString() + "',";
                    tkprq = tkprq + "'" + computer.Language.ToString() + "',";
                    tkprq = tkprq + "'" + computer.Tariff.ToString() + "',";
                    tkprq = tkprq + "'" + computer.Status.ToString() + "',";
                    // Eighth placeholder, PIN, placed after the four quoted integers Country,
                    // Language, Tariff and Status.
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "'" + computer.Location.ToString() + "',";
                    // Ninth and tenth placeholders: LocationName, then TariffName.
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "'" + computer.customerGroup.ToString() + "',";
                    // Eleventh placeholder, customerGroupName.
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "'" + computer.company.ToString() + "',";
                    // Twelfth and last placeholder, companyName. kodiLanguage follows as a quoted
                    // integer with no trailing comma, because each optional date value brings its
                    // own leading comma.
                    tkprq = tkprq + "?,";
                    tkprq = tkprq + "'" + computer.kodiLanguage.ToString() + "'";

                    // Dates are formatted in the invariant culture as yyyy-MM-dd HH:mm. Seconds
                    // and fractions of a second are dropped, and the text does not depend on the
                    // machine's culture settings.
                    if (computer.RightStart != null)
                    {
                        DateTime dtKtmg = (DateTime)computer.RightStart;

                        string statementRtWv = dtKtmg.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        tkprq = tkprq + ",'" + statementRtWv + "'";
                    }


                    if (computer.RightEnd != null)
                    {
                        DateTime dtlAln = (DateTime)computer.RightEnd;

                        string statementPGhe = dtlAln.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        tkprq = tkprq + ",'" + statementPGhe + "'";
                    }

                    tkprq = tkprq + ");";

                    SqlCeCommand myCommand = new SqlCeCommand(tkprq);

                    //param FirstName
                    if (computer.FirstName == null || computer.FirstName == "")
                    { myCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // Uses the same empty-string substitution and (length + 1) * 2 sizing as
                        // saveComputerCE. Because binding is positional, the twelve Add calls must
                        // follow the placeholder order above, starting with FirstName.
                        int lngJPQm = computer.FirstName.Length;
                        lngJPQm += 1;
                        myCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, lngJPQm * 2).Value = computer.FirstName;
                    }

                    //param LastName
                    if (computer.LastName == null || computer.LastName == "")
                    { myCommand.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngXNuE = computer.LastName.Length;
                        lngXNuE += 1;
                        myCommand.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, lngXNuE * 2).Value = computer.LastName;
                    }

                    //param Address1
                    if (computer.Address1 == null || computer.Address1 == "")
                    { myCommand.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngaXfw = computer.Address1.Length;
                        lngaXfw += 1;
                        myCommand.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, lngaXfw * 2).Value = computer.Address1;
                    }

                    //param Address2
                    if (computer.Address2 == null || computer.Address2 == "")
                    { myCommand.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngRImc = computer.Address2.Length;
                        lngRImc += 1;
                        myCommand.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, lngRImc * 2).Value = computer.Address2;
                    }

                    //param Town
                    if (computer.Town == null || computer.Town == "")
                    { myCommand.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngsFQc = computer.Town.Length;
                        lngsFQc += 1;
                        myCommand.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, lngsFQc * 2).Value = computer.Town;
                    }

                    //param Zip
                    if (computer.Zip == null || computer.Zip == "")
                    { myCommand.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngJyUo = computer.Zip.Length;
                        lngJyUo += 1;
                        myCommand.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, lngJyUo * 2).Value = computer.Zip;
                    }

                    //param State
                    if (computer.State == null || computer.State == "")
                    { myCommand.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngOxWN = computer.State.Length;
                        lngOxWN += 1;
                        myCommand.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, lngOxWN * 2).Value = computer.State;
                    }

                    //param PIN
                    if (computer.PIN == null || computer.PIN == "")
                    { myCommand.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // PIN is added after State because its placeholder comes after the four
                        // literal integers in the VALUES list.
                        int lngllGR = computer.PIN.Length;
                        lngllGR += 1;
                        myCommand.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, lngllGR * 2).Value = computer.PIN;
                    }

                    //param LocationName
                    if (computer.LocationName == null || computer.LocationName == "")
                    { myCommand.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // LocationName and TariffName follow PIN, matching the placeholders that
                        // sit on either side of the literal Location value.
                        int lngRZPB = computer.LocationName.Length;
                        lngRZPB += 1;
                        myCommand.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, lngRZPB * 2).Value = computer.LocationName;
                    }

                    //param TariffName
                    if (computer.TariffName == null || computer.TariffName == "")
                    { myCommand.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngkdyI = computer.TariffName.Length;
                        lngkdyI += 1;
                        myCommand.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, lngkdyI * 2).Value = computer.TariffName;
                    }

                    //param customerGroupName
                    if (computer.customerGroupName == null || computer.customerGroupName == "")
                    { myCommand.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngcSxZ = computer.customerGroupName.Length;
                        lngcSxZ += 1;
                        myCommand.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, lngcSxZ * 2).Value = computer.customerGroupName;
                    }

                    //param companyName
                    if (computer.companyName == null || computer.companyName == "")
                    { myCommand.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // companyName is added last, matching the final placeholder before
                        // kodiLanguage.
                        int lngZSTn = computer.companyName.Length;
                        lngZSTn += 1;
                        myCommand.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, lngZSTn * 2).Value = computer.companyName;
                    }




                    // The connection is attached only after every parameter is in place. The same
                    // command is reused for the identity query below.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The identity query runs on the same connection directly after the insert.
                    // That is what ties @@Identity to the row this call just created.
                    tkprq = "Select @@Identity";

                    myCommand.CommandText = tkprq;
                    // The parameters from the insert stay on the command, but this text has no
                    // placeholders. If this line throws, retour stays 0 even though the row has
                    // already been inserted.
                    retour = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception Ex)
            {
                // Any caught failure returns whatever retour holds, 0 unless the identity was
                // already read, with the message in errorT.
                errorT = Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }
            return retour;
        }

        /// <summary>
        /// Updates the Customers row whose compteur column equals computer.counter. Every field is
        /// rewritten from the object, and each date only when it has a value. Returns true once the
        /// statement runs without an exception, whether or not a row matched.
        /// </summary>
        public bool saveCustomerCE(TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlCeConnection myConnection = null;
            bool retour = false;

            if (ok != 1)
            {
                return retour;
            }

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Follows the same text-versus-literal split as insertCustomerCE. Here the
                    // twelve placeholders run FirstName through State, then PIN, then
                    // LocationName, TariffName, customerGroupName and companyName, and the
                    // parameters below are added in that order.
                    string tkprq = "UPDATE Customers SET ";
                    tkprq = tkprq + " [Title]='" + computer.Title.ToString() + "',";
                    tkprq = tkprq + "[FirstName]=?,";
                    tkprq = tkprq + "[LastName]=?,";
                    tkprq = tkprq + "[Address1]=?,";
                    tkprq = tkprq + "[Address2]=?,";
                    tkprq = tkprq + "[Town]=?,";
                    tkprq = tkprq + "[Zip]=?,";
                    tkprq = tkprq + "[State]=?,";
                    tkprq = tkprq + "[Country]='" + computer.Country.ToString() + "',";
                    tkprq = tkprq + "[Language]='" + computer.Language.ToString() + "',";
                    tkprq = tkprq + "[Tariff]='" + computer.Tariff.ToString() + "',";
                    tkprq = tkprq + "[Status]='" + computer.Status.ToString() + "',";
                    tkprq = tkprq + "[PIN]=?";

                    // The date assignments sit between PIN and Location, and each carries its own
                    // leading comma. The Location piece also starts with a comma, so the SET list
                    // stays well-formed whether zero, one or both dates are present. A date
                    // without a value leaves that column's stored content unchanged.
                    if (computer.RightStart != null)
                    {
                        DateTime dtKtmg = (DateTime)computer.RightStart;
                        string statementRtWv = dtKtmg.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        tkprq = tkprq + ",[RightStart]='" + statementRtWv + "'";
                    }


                    if (computer.RightEnd != null)
                    {
                        DateTime dtlAln = (DateTime)computer.RightEnd;

                        string statementPGhe = dtlAln.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        tkprq = tkprq + ",[RightEnd]='" + statementPGhe + "'";
                    }

                    // Location, customerGroup, company and kodiLanguage are quoted integers, like
                    // Title and the other numeric fields above.
                    tkprq = tkprq + ",[Location]='" + computer.Location.ToString() + "',";
                    tkprq = tkprq + "[LocationName]=?,";
                    tkprq = tkprq + "[TariffName]=?,";
                    tkprq = tkprq + "[customerGroup]='" + computer.customerGroup.ToString() + "',";
                    tkprq = tkprq + "[customerGroupName]=?,";
                    tkprq = tkprq + "[company]='" + computer.company.ToString() + "',";
                    tkprq = tkprq + "[companyName]=?,";
                    tkprq = tkprq + "[kodiLanguage]='" + computer.kodiLanguage.ToString() + "'";



                    // The counter is compared as quoted text; counter 17 gives WHERE
                    // (([compteur])='17').
                    tkprq = tkprq + " WHERE (([compteur])='" + computer.counter.ToString() + "');";

                    SqlCeCommand myCommand = new SqlCeCommand(tkprq);

                    //param FirstName
                    if (computer.FirstName == null || computer.FirstName == "")
                    { myCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // Same sizing rule as the other text parameters. The Add calls keep the
                        // placeholder order, starting with FirstName.
                        int lngJPQm = computer.FirstName.Length;
                        lngJPQm += 1;
                        myCommand.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, lngJPQm * 2).Value = computer.FirstName;
                    }

                    //param LastName
                    if (computer.LastName == null || computer.LastName == "")
                    { myCommand.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngXNuE = computer.LastName.Length;
                        lngXNuE += 1;
                        myCommand.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, lngXNuE * 2).Value = computer.LastName;
                    }

                    //param Address1
                    if (computer.Address1 == null || computer.Address1 == "")
                    { myCommand.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngaXfw = computer.Address1.Length;
                        lngaXfw += 1;
                        myCommand.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, lngaXfw * 2).Value = computer.Address1;
                    }

                    //param Address2
                    if (computer.Address2 == null || computer.Address2 == "")
                    { myCommand.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngRImc = computer.Address2.Length;
                        lngRImc += 1;
                        myCommand.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, lngRImc * 2).Value = computer.Address2;
                    }

                    //param Town
                    if (computer.Town == null || computer.Town == "")
                    { myCommand.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngsFQc = computer.Town.Length;
                        lngsFQc += 1;
                        myCommand.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, lngsFQc * 2).Value = computer.Town;
                    }

                    //param Zip
                    if (computer.Zip == null || computer.Zip == "")
                    { myCommand.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngJyUo = computer.Zip.Length;
                        lngJyUo += 1;
                        myCommand.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, lngJyUo * 2).Value = computer.Zip;
                    }

                    //param State
                    if (computer.State == null || computer.State == "")
                    { myCommand.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngOxWN = computer.State.Length;
                        lngOxWN += 1;
                        myCommand.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, lngOxWN * 2).Value = computer.State;
                    }

                    //param PIN
                    if (computer.PIN == null || computer.PIN == "")
                    { myCommand.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        // PIN is the eighth placeholder. The date literals that follow it in the
                        // SQL are inline text and take no parameters, so LocationName is the next
                        // one added.
                        int lngllGR = computer.PIN.Length;
                        lngllGR += 1;
                        myCommand.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, lngllGR * 2).Value = computer.PIN;
                    }

                    //param LocationName
                    if (computer.LocationName == null || computer.LocationName == "")
                    { myCommand.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngRZPB = computer.LocationName.Length;
                        lngRZPB += 1;
                        myCommand.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, lngRZPB * 2).Value = computer.LocationName;
                    }

                    //param TariffName
                    if (computer.TariffName == null || computer.TariffName == "")
                    { myCommand.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngkdyI = computer.TariffName.Length;
                        lngkdyI += 1;
                        myCommand.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, lngkdyI * 2).Value = computer.TariffName;
                    }

                    //param customerGroupName
                    if (computer.customerGroupName == null || computer.customerGroupName == "")
                    { myCommand.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngcSxZ = computer.customerGroupName.Length;
                        lngcSxZ += 1;
                        myCommand.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, lngcSxZ * 2).Value = computer.customerGroupName;
                    }

                    //param companyName
                    if (computer.companyName == null || computer.companyName == "")
                    { myCommand.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, 255).Value = ""; }
                    else
                    {
                        int lngZSTn = computer.companyName.Length;
                        lngZSTn += 1;
                        myCommand.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, lngZSTn * 2).Value = computer.companyName;
                    }

                    // The connection is attached just before execution. The row count is ignored,
                    // which is why a counter that matches no row still returns true.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    retour = true;
                }
            }
            catch (Exception Ex)
            {
                // Only the message survives, and the method returns false.
                errorT = Ex.Message;
            }
            finally
            {
                // Closes only an open connection, then disposes it in every case once created, the
                // same cleanup as in every method here.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }

            return retour;
        }
    }
}
