/*
 * Reads and writes rows of the Computers, Customers and statsMDB tables of a SQL Server database
 * for the partial class TVToolsEveryWhereDatabase. Each method returns its default result straight
 * away unless the class field ok equals 1. Otherwise it opens its own SqlConnection from
 * myConnectionString, builds one command, runs it, and closes and disposes the connection in
 * finally. Integer values are written into the SQL text, while text and date values go in as typed
 * parameters, with null or empty text sent as an empty string. Exceptions raised inside the
 * database work are caught, their message is copied into errorT, and the caller gets the default
 * result or whatever was gathered before the failure.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Text;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Sets the Level and S1 columns of the Computers row whose counterID equals idComputer. It
        /// returns true once the update has run, which means the command ran without error, not
        /// that a row matched. An unknown idComputer updates nothing and still returns true,
        /// because the row count from ExecuteNonQuery is discarded.
        /// </summary>
        public bool saveComputerScheduleLevelSQL(int idComputer, int idLevel, string leveName, ref string errorT)
        {
            // Declared outside the try block so that finally can close and dispose it whether
            // Open, the update or nothing failed.
            SqlConnection cn2 = null;
            bool result = false;
            // Gate shared by every method here: unless ok is 1, the database is not touched, false
            // is returned and errorT keeps its old value.
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    // idLevel goes into the SQL text as a number, for example 3 becomes
                    // [Level]='3'. Only the level name travels as a parameter.
                    string sque = "UPDATE Computers SET [Level]='" + idLevel.ToString() + "',[S1]=@S1" + " WHERE (([counterID])=" + idComputer.ToString() + ");";
                    SqlCommand cmd = new SqlCommand(sque);
                    // Null and empty names both store an empty string in S1, never a database
                    // NULL, and are sent with a fixed declared size of 255.
                    if (leveName == null || leveName == "")
                    {
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The declared size becomes (length + 1) * 2, which is always larger than
                        // the string, so the name is sent whole. For "Night" (5 characters), nbc
                        // becomes 6 and the size is 12.
                        int nbc = leveName.Length;
                        nbc++;
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, nbc * 2).Value = leveName;
                    }
                    // The command was created without a connection, so it has to be attached here
                    // before ExecuteNonQuery, or the call throws and ends in the catch block.
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    // Reached only after ExecuteNonQuery returns. An exception in Open or in the
                    // update skips this line and leaves the result false.
                    result = true;
                }
            }
            catch (Exception e)
            {
                // Only the message is kept and the exception is swallowed. On success errorT is
                // not touched, so a caller should clear it beforehand if it checks it afterwards.
                errorT = e.Message;
            }
            finally
            {
                // Close is called only on an open connection, since Open itself may have thrown.
                // Dispose runs whenever the object was created.
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Stores a new PCName for the Computers row with counterID idComputer. It uses the same ok
        /// gate, per-call connection and errorT reporting as the schedule-level update, and returns
        /// true once the update ran.
        /// </summary>
        public bool saveComputerNameSQL(int idComputer, string PCName, ref string errorT)
        {
            SqlConnection cn2 = null;
            bool result = false;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    // Only the name is a parameter. idComputer is written into the WHERE clause as
                    // a number.
                    string sque = "UPDATE Computers SET [PCName]=@PCName" + " WHERE (([counterID])=" + idComputer.ToString() + ");";
                    SqlCommand cmd = new SqlCommand(sque);
                    // Unlike the other text parameters in this file, the name always gets a fixed
                    // size of 255, so a longer name is cut to its first 255 characters before it
                    // is sent.
                    cmd.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255).Value = PCName;
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    result = true;
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the maintenance data of one Computers row, keyed by computer.counterID.
        /// MaintenanceType and level go in as inline numbers; MaintenanceLogin,
        /// MaintenancePassword, MaintenanceName and S1 to S6 go in as parameters. Every listed
        /// column is overwritten, so a field left null or empty on the object clears the stored
        /// value to an empty string. Returns true once the update has run.
        /// </summary>
        public bool saveComputerSQL(TVToolsResponseComputersEVW computer, ref string errorT)
        {
            SqlConnection cn2 = null;
            bool result = false;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    // The nine placeholders in this text must each match a Parameters.Add call
                    // below. A placeholder without a parameter makes ExecuteNonQuery throw, which
                    // ends as false with the message in errorT.
                    string sque = "UPDATE Computers SET [MaintenanceType]='" + computer.MaintenanceType.ToString() + "',[Level]='" + computer.level.ToString() + "',[MaintenanceLogin]=@MaintenanceLogin,[MaintenancePassword]=@MaintenancePassword,[MaintenanceName]=@MaintenanceName,[S1]=@S1,[S2]=@S2,[S3]=@S3,[S4]=@S4,[S5]=@S5,[S6]=@S6" + " WHERE (([counterID])=" + computer.counterID.ToString() + ");";
                    SqlCommand cmd = new SqlCommand(sque);
                    // The same rule applies to all nine text fields: null or empty becomes "" with
                    // size 255, otherwise the size is (length + 1) * 2. A 10-character login, for
                    // example, gets size 22.
                    if (computer.MaintenanceLogin == null || computer.MaintenanceLogin == "")
                    {
                        cmd.Parameters.Add("@MaintenanceLogin", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.MaintenanceLogin.Length;
                        nbc++;
                        cmd.Parameters.Add("@MaintenanceLogin", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.MaintenanceLogin;
                    }
                    if (computer.MaintenancePassword == null || computer.MaintenancePassword == "")
                    {
                        cmd.Parameters.Add("@MaintenancePassword", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.MaintenancePassword.Length;
                        nbc++;
                        cmd.Parameters.Add("@MaintenancePassword", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.MaintenancePassword;
                    }
                    if (computer.MaintenanceName == null || computer.MaintenanceName == "")
                    {
                        cmd.Parameters.Add("@MaintenanceName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.MaintenanceName.Length;
                        nbc++;
                        cmd.Parameters.Add("@MaintenanceName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.MaintenanceName;
                    }
                    // S1 to S6 are written in full on every call, so callers must load the current
                    // values into the object first if they only mean to change some of them.
                    if (computer.S1 == null || computer.S1 == "")
                    {
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S1.Length;
                        nbc++;
                        cmd.Parameters.Add("@S1", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S1;
                    }
                    if (computer.S2 == null || computer.S2 == "")
                    {
                        cmd.Parameters.Add("@S2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S2.Length;
                        nbc++;
                        cmd.Parameters.Add("@S2", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S2;
                    }
                    if (computer.S3 == null || computer.S3 == "")
                    {
                        cmd.Parameters.Add("@S3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S3.Length;
                        nbc++;
                        cmd.Parameters.Add("@S3", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S3;
                    }
                    if (computer.S4 == null || computer.S4 == "")
                    {
                        cmd.Parameters.Add("@S4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S4.Length;
                        nbc++;
                        cmd.Parameters.Add("@S4", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S4;
                    }
                    if (computer.S5 == null || computer.S5 == "")
                    {
                        cmd.Parameters.Add("@S5", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S5.Length;
                        nbc++;
                        cmd.Parameters.Add("@S5", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S5;
                    }
                    if (computer.S6 == null || computer.S6 == "")
                    {
                        cmd.Parameters.Add("@S6", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.S6.Length;
                        nbc++;
                        cmd.Parameters.Add("@S6", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.S6;
                    }
                    // The command is attached to the open connection only after all parameters are
                    // in place, and only then executed.
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    result = true;
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a single '!'-separated string listing the computers of the given companies whose
        /// type is not 1. The first token is bufVX[8], and each qualifying row adds three more:
        /// PCName, counterID and the company id. For companyIDs {3}, with bufVX[8] = 0 and one row
        /// "Hall" / 12 of type 0, the result is "60!Hall!12!3". An empty companyIDs array gives
        /// only the first token, and when ok isn't 1 the result is "".
        /// </summary>
        public string getPlayerPCListSQL(int[] companyIDs, ref string errorT)
        {
            String result = "";
            SqlConnection cn2 = null;
            if (ok != 1)
            {
                return result;
            }

            // A zero in bufVX[8] is replaced by 60 and written back into the shared array, so
            // later calls and any other readers of bufVX see 60 from then on.
            if (bufVX[8] == 0)
            {
                bufVX[8] = 60;
            }
            // The leading token is written before any query runs, so a failed query still returns
            // it, with errorT set.
            result = bufVX[8].ToString();

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();

                    // One query runs per company id on the same open connection, with companies
                    // taken in array order. A company id listed twice adds its computers twice.
                    foreach (int companyID in companyIDs)
                    {
                        SqlCommand cmdq;
                        // Within each company the rows come back sorted by PCName, so the overall
                        // order is company order first, then name.
                        String sque = "SELECT * FROM Computers WHERE (Computers.company_ID=" + companyID.ToString() + ") ORDER BY Computers.PCName;";
                        cmdq = new SqlCommand(sque);
                        cmdq.Connection = cn2;
                        SqlDataReader records = cmdq.ExecuteReader();
                        // The type column is read as text and parsed with myIntParse; the filter
                        // below compares that parsed value with 1.
                        while (records.Read())
                        {
                            // check not a player otherwise a player cannot check in other clients
                            if (myIntParse(records["type"].ToString()) != 1)
                            {
                                if (records["PCName"] != null && records["counterID"] != null)
                                {
                                    // Tokens are appended in the fixed order name, id, company, so
                                    // a reader splitting on '!' takes them in groups of three
                                    // after the leading token.
                                    result += "!" + records["PCName"].ToString();
                                    result += "!" + records["counterID"].ToString();
                                    result += "!" + companyID.ToString();
                                }
                            }
                        }
                        // Each reader is closed inside the loop, before the next ExecuteReader on
                        // this connection.
                        records.Close();
                        records.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // If the query for one company fails, the tokens already added for earlier
                // companies stay in the returned string, and later companies are not queried.
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns Customers rows as TVToolsResponseCustomerEVW objects. A status of 0 returns
        /// every customer ordered by LastName; any other value returns only customers with that
        /// Status, ordered by FirstName. When ok isn't 1 the list is empty. After an error it holds
        /// the rows read before the failure.
        /// </summary>
        public List<TVToolsResponseCustomerEVW> getCustomerListSQL(int status, ref string errorT)
        {
            List<TVToolsResponseCustomerEVW> result = new List<TVToolsResponseCustomerEVW>();
            SqlConnection cn2 = null;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    SqlCommand cmdq;
                    string sque = "";
                    // 0 is the only value that skips the filter, so no customer can be selected by
                    // a stored Status of 0 alone.
                    if (status == 0)  //all 
                    {
                        sque = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    }
                    else
                    {
                        // status is written into the SQL text as a number, for example 2 gives
                        // WHERE (Customers.Status=2).
                        sque = "SELECT * FROM Customers WHERE (Customers.Status=" + status.ToString() + ") ORDER BY Customers.FirstName;";
                    }
                    cmdq = new SqlCommand(sque);
                    cmdq.Connection = cn2;
                    SqlDataReader records = cmdq.ExecuteReader();
                    // Columns are read by position. The mapping depends on SELECT * returning the
                    // Customers columns in exactly this order, from 0 to 23; adding or reordering
                    // a table column shifts every later field.
                    while (records.Read())
                    {
                        TVToolsResponseCustomerEVW comp = new TVToolsResponseCustomerEVW();

                        // Each field is set only when its column isn't NULL. For a NULL column the
                        // new object keeps whatever value its constructor gave that field.
                        if (!records.IsDBNull(0)) { comp.counter = records.GetInt32(0); }
                        if (!records.IsDBNull(1)) { comp.Title = records.GetInt32(1); }
                        if (!records.IsDBNull(2)) { comp.FirstName = records.GetString(2); }
                        if (!records.IsDBNull(3)) { comp.LastName = records.GetString(3); }
                        if (!records.IsDBNull(4)) { comp.Address1 = records.GetString(4); }
                        if (!records.IsDBNull(5)) { comp.Address2 = records.GetString(5); }
                        if (!records.IsDBNull(6)) { comp.Town = records.GetString(6); }
                        if (!records.IsDBNull(7)) { comp.Zip = records.GetString(7); }
                        if (!records.IsDBNull(8)) { comp.State = records.GetString(8); }
                        // GetInt32, GetString and GetDateTime need the stored column type to
                        // match. A mismatch throws, which stops the loop and returns the customers
                        // gathered so far with errorT set.
                        if (!records.IsDBNull(9)) { comp.Country = records.GetInt32(9); }
                        if (!records.IsDBNull(10)) { comp.Language = records.GetInt32(10); }
                        if (!records.IsDBNull(11)) { comp.Location = records.GetInt32(11); }
                        if (!records.IsDBNull(12)) { comp.Tariff = records.GetInt32(12); }
                        if (!records.IsDBNull(13)) { comp.Status =records.GetInt32(13); }
                        if (!records.IsDBNull(14)) { comp.PIN = records.GetString(14); }
                        // RightStart and RightEnd stay unassigned for NULL columns, which the
                        // insert and update methods below treat as "no date".
                        if (!records.IsDBNull(15)) { comp.RightStart = records.GetDateTime(15); }
                        if (!records.IsDBNull(16)) { comp.RightEnd = records.GetDateTime(16); }
                        if (!records.IsDBNull(17)) { comp.LocationName = records.GetString(17); }
                        if (!records.IsDBNull(18)) { comp.TariffName = records.GetString(18); }
                        if (!records.IsDBNull(19)) { comp.customerGroup = records.GetInt32(19); }
                        if (!records.IsDBNull(20)) { comp.customerGroupName = records.GetString(20); }
                        if (!records.IsDBNull(21)) { comp.company = records.GetInt32(21); }
                        if (!records.IsDBNull(22)) { comp.companyName = records.GetString(22); }
                        if (!records.IsDBNull(23)) { comp.kodiLanguage = records.GetInt32(23); }

                        // A new object is created per row, so the list never shares one instance
                        // between customers.
                        result.Add(comp);
                    }
                    records.Close();
                    records.Dispose();
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts one Customers row built from the object. It returns the identity value created
        /// for the row, or 0 when ok isn't 1 or the insert fails. The object's counter field is not
        /// written; the database supplies the key, and the caller gets it back as the return value.
        /// </summary>
        public int insertCustomerSQL(TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlConnection cn2 = null;
            Int32 result = 0;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    // The column list and the VALUES list are built in parallel and must keep the
                    // same order. The optional date columns come last in both, with RightStart
                    // before RightEnd.
                    string sque = "INSERT INTO Customers([Title],[FirstName],[LastName],[Address1],[Address2],[Town],[Zip],[State],[Country],[Language],[Tariff],[Status],[PIN],[Location],[LocationName],[TariffName],[customerGroup],[customerGroupName],[company],[companyName],[kodiLanguage]";
                    // A null RightStart or RightEnd is left out of the statement entirely rather
                    // than being sent as NULL.
                    if (computer.RightStart.HasValue)
                    {
                        sque += ",[RightStart]";
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        sque += ",[RightEnd]";
                    }
                    sque += ") VALUES (";
                    // Numbers are written as text literals, for example a Title of 2 becomes '2'.
                    // Names, address parts and the PIN go through parameters.
                    sque += "'" + computer.Title.ToString() + "',";
                    sque += "@FirstName,";
                    sque += "@LastName,";
                    sque += "@Address1,";
                    sque += "@Address2,";
                    sque += "@Town,";
                    sque += "@Zip,";
                    sque += "@State,";
                    sque += "'" + computer.Country.ToString() + "',";
                    sque += "'" + computer.Language.ToString() + "',";
                    sque += "'" + computer.Tariff.ToString() + "',";
                    sque += "'" + computer.Status.ToString() + "',";
                    sque += "@PIN,";
                    sque += "'" + computer.Location.ToString() + "',";
                    sque += "@LocationName,";
                    sque += "@TariffName,";
                    sque += "'" + computer.customerGroup.ToString() + "',";
                    sque += "@customerGroupName,";
                    sque += "'" + computer.company.ToString() + "',";
                    sque += "@companyName,";
                    sque += "'" + computer.kodiLanguage.ToString() + "'";
                    // These placeholders are emitted under the same conditions and in the same
                    // order as the column names above, so each date lands in its own column.
                    if (computer.RightStart.HasValue)
                    {
                        sque += ",@maDate";
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        sque += ",@maDate1";
                    }
                    sque += ");";
                    SqlCommand cmd = new SqlCommand(sque);
                    // The date parameters are added only when their placeholders were emitted,
                    // which keeps placeholders and parameters in step.
                    if (computer.RightStart.HasValue)
                    {
                        cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.RightStart.Value;
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.RightEnd.Value;
                    }
                    // The same rule applies to each text field: null or empty is stored as "" with
                    // size 255, otherwise the size is (length + 1) * 2. A 4-character PIN, for
                    // example, gets size 10.
                    if (computer.FirstName == null || computer.FirstName == "")
                    {
                        cmd.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.FirstName.Length;
                        nbc++;
                        cmd.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.FirstName;
                    }
                    if (computer.LastName == null || computer.LastName == "")
                    {
                        cmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.LastName.Length;
                        nbc++;
                        cmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.LastName;
                    }
                    if (computer.Address1 == null || computer.Address1 == "")
                    {
                        cmd.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Address1.Length;
                        nbc++;
                        cmd.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Address1;
                    }
                    if (computer.Address2 == null || computer.Address2 == "")
                    {
                        cmd.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Address2.Length;
                        nbc++;
                        cmd.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Address2;
                    }
                    if (computer.Town == null || computer.Town == "")
                    {
                        cmd.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Town.Length;
                        nbc++;
                        cmd.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Town;
                    }
                    if (computer.Zip == null || computer.Zip == "")
                    {
                        cmd.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Zip.Length;
                        nbc++;
                        cmd.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Zip;
                    }
                    if (computer.State == null || computer.State == "")
                    {
                        cmd.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.State.Length;
                        nbc++;
                        cmd.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.State;
                    }
                    if (computer.PIN == null || computer.PIN == "")
                    {
                        cmd.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.PIN.Length;
                        nbc++;
                        cmd.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.PIN;
                    }
                    if (computer.LocationName == null || computer.LocationName == "")
                    {
                        cmd.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.LocationName.Length;
                        nbc++;
                        cmd.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.LocationName;
                    }
                    if (computer.TariffName == null || computer.TariffName == "")
                    {
                        cmd.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.TariffName.Length;
                        nbc++;
                        cmd.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.TariffName;
                    }
                    if (computer.customerGroupName == null || computer.customerGroupName == "")
                    {
                        cmd.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.customerGroupName.Length;
                        nbc++;
                        cmd.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.customerGroupName;
                    }
                    if (computer.companyName == null || computer.companyName == "")
                    {
                        cmd.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.companyName.Length;
                        nbc++;
                        cmd.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.companyName;
                    }
                    // All parameters must be attached before this point; any placeholder left
                    // unbound makes ExecuteNonQuery throw, and the method returns 0.
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();

                    // Reusing cmd keeps the same connection and session, so @@Identity reports the
                    // identity produced by this session's latest insert. The parameters stay
                    // attached, but the new text does not use them.
                    sque = "Select @@Identity";
                    cmd.CommandText = sque;
                    // ExecuteScalar returns the identity as a numeric value, which Convert.ToInt32
                    // narrows into the int result.
                    result = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The result stays 0 on any failure. If the insert succeeded but reading the
                // identity failed, the row exists yet 0 is returned.
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites a Customers row from the object, selecting the row whose compteur column
        /// equals counter, and returns true once the update has run. All text and numeric columns
        /// are rewritten on each call, with null or empty text stored as "". The two dates are
        /// handled differently, as described at their branches.
        /// </summary>
        public bool saveCustomerSQL(TVToolsResponseCustomerEVW computer, ref string errorT)
        {
            SqlConnection cn2 = null;
            bool result = false;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    // The integer fields are written in as text literals. The text fields use
                    // placeholders that must match the parameters added further down.
                    string sque = "UPDATE Customers SET" +
                        "  [Title]='" + computer.Title.ToString() + "'" +
                        ",[FirstName]=@FirstName" +
                        ",[LastName]=@LastName" +
                        ",[Address1]=@Address1" +
                        ",[Address2]=@Address2" +
                        ",[Town]=@Town" +
                        ",[Zip]=@Zip" +
                        ",[State]=@State" +
                        ",[Country]='" + computer.Country.ToString() + "'" +
                        ",[Language]='" + computer.Language.ToString() + "'" +
                        ",[Tariff]='" + computer.Tariff.ToString() + "'" +
                        ",[Status]='" + computer.Status.ToString() + "'" +
                        ",[PIN]=@PIN";
                    // RightStart and RightEnd are in the SET list only when they have a value, so
                    // a null date leaves the stored date unchanged instead of clearing it.
                    if (computer.RightStart.HasValue)
                    {
                        sque += ",[RightStart]=@maDate";
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        sque += ",[RightEnd]=@maDate1";
                    }

                    // These columns follow the optional dates in the SET list. The order there
                    // does not matter to SQL, but every placeholder here still needs its
                    // parameter.
                    sque += ",[Location]='" + computer.Location.ToString() + "'" +
                        ",[LocationName]=@LocationName" +
                        ",[TariffName]=@TariffName" +
                        ",[customerGroup]='" + computer.customerGroup.ToString() + "'" +
                        ",[customerGroupName]=@customerGroupName" +
                        ",[company]='" + computer.company.ToString() + "'" +
                        ",[companyName]=@companyName" +
                        ",[kodiLanguage]='" + computer.kodiLanguage.ToString() + "'";
                    // The key is matched as a text literal, for example counter 42 gives WHERE
                    // (([compteur])='42'). When no row matches, the method still returns true.
                    sque += " WHERE (([compteur])='" + computer.counter.ToString() + "');";
                    SqlCommand cmd = new SqlCommand(sque);
                    // Date parameters are added under the same HasValue tests that emitted their
                    // placeholders above.
                    if (computer.RightStart.HasValue)
                    {
                        cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.RightStart.Value;
                    }
                    if (computer.RightEnd.HasValue)
                    {
                        cmd.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.RightEnd.Value;
                    }
                    // The text-field rule is the same as in the insert: "" with size 255 for null
                    // or empty, otherwise (length + 1) * 2.
                    if (computer.FirstName == null || computer.FirstName == "")
                    {
                        cmd.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.FirstName.Length;
                        nbc++;
                        cmd.Parameters.Add("@FirstName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.FirstName;
                    }
                    if (computer.LastName == null || computer.LastName == "")
                    {
                        cmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.LastName.Length;
                        nbc++;
                        cmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.LastName;
                    }
                    if (computer.Address1 == null || computer.Address1 == "")
                    {
                        cmd.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Address1.Length;
                        nbc++;
                        cmd.Parameters.Add("@Address1", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Address1;
                    }
                    if (computer.Address2 == null || computer.Address2 == "")
                    {
                        cmd.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Address2.Length;
                        nbc++;
                        cmd.Parameters.Add("@Address2", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Address2;
                    }
                    if (computer.Town == null || computer.Town == "")
                    {
                        cmd.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Town.Length;
                        nbc++;
                        cmd.Parameters.Add("@Town", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Town;
                    }
                    if (computer.Zip == null || computer.Zip == "")
                    {
                        cmd.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Zip.Length;
                        nbc++;
                        cmd.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Zip;
                    }
                    if (computer.State == null || computer.State == "")
                    {
                        cmd.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.State.Length;
                        nbc++;
                        cmd.Parameters.Add("@State", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.State;
                    }
                    if (computer.PIN == null || computer.PIN == "")
                    {
                        cmd.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.PIN.Length;
                        nbc++;
                        cmd.Parameters.Add("@PIN", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.PIN;
                    }
                    if (computer.LocationName == null || computer.LocationName == "")
                    {
                        cmd.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.LocationName.Length;
                        nbc++;
                        cmd.Parameters.Add("@LocationName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.LocationName;
                    }
                    if (computer.TariffName == null || computer.TariffName == "")
                    {
                        cmd.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.TariffName.Length;
                        nbc++;
                        cmd.Parameters.Add("@TariffName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.TariffName;
                    }
                    if (computer.customerGroupName == null || computer.customerGroupName == "")
                    {
                        cmd.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.customerGroupName.Length;
                        nbc++;
                        cmd.Parameters.Add("@customerGroupName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.customerGroupName;
                    }
                    if (computer.companyName == null || computer.companyName == "")
                    {
                        cmd.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.companyName.Length;
                        nbc++;
                        cmd.Parameters.Add("@companyName", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.companyName;
                    }
                    // The connection is attached only after every parameter is in place.
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    result = true;
                }
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads statsMDB rows into statsMDB objects: every row when id is 0, otherwise only rows
        /// whose compteur column equals id. Errors are also passed to AjouteDebug, tagged with the
        /// method name, before the message is copied into errorT.
        /// </summary>
        public List<statsMDB> getStatsMDBSQL(int id, ref string errorT)
        {
            List<statsMDB> result = new List<statsMDB>();
            SqlConnection cn2 = null;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();

                    SqlCommand cmdq;
                    string sque = "";
                    // 0 is the only value that skips the filter.
                    if (id == 0)  //all 
                    {
                        sque = "SELECT * FROM statsMDB;";
                    }
                    else
                    {
                        // id is written as a text literal, for example 7 gives compteur='7'.
                        sque = "SELECT * FROM statsMDB WHERE statsMDB.compteur='" + id.ToString() + "';";
                    }
                    cmdq = new SqlCommand(sque);
                    cmdq.Connection = cn2;
                    SqlDataReader records = cmdq.ExecuteReader();
                    while (records.Read())
                    {
                        // Six columns are read by position, so the table must keep this column
                        // order under SELECT *. A NULL column leaves that field at its constructor
                        // value.
                        statsMDB comp = new statsMDB();

                        if (!records.IsDBNull(0)) { comp.counter = records.GetInt32(0); }
                        if (!records.IsDBNull(1)) { comp.mdbId = records.GetInt32(1); }
                        if (!records.IsDBNull(2)) { comp.mdbName = records.GetString(2); }
                        if (!records.IsDBNull(3)) { comp.mdbRecordId = records.GetInt32(3); }
                        if (!records.IsDBNull(4)) { comp.Title = records.GetString(4); }
                        if (!records.IsDBNull(5)) { comp.lastModified = records.GetDateTime(5); }
                       
                        // Each row gets its own object. On a read error, the rows added so far
                        // remain in the returned list.
                        result.Add(comp);
                    }
                    records.Close();
                    records.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is recorded twice, once through AjouteDebug and once in errorT for
                // the caller.
                AjouteDebug("getStatsMDBSQL error=" + e.Message);
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts one statsMDB row and returns its new identity, or 0 on failure or when ok isn't
        /// 1. lastModified always gets the current local time, whatever value the object carries.
        /// The counter field is left to the database.
        /// </summary>
        public int insertStatsMDBSQL(statsMDB computer, ref string errorT)
        {
            SqlConnection cn2 = null;
            Int32 result = 0;
            if (ok != 1)
            {
                return result;
            }

            try
            {
                cn2 = new SqlConnection(myConnectionString);
                if (cn2 != null)
                {
                    cn2.Open();
                    string sque = "INSERT INTO statsMDB([mdbId],[mdbName],[mdbRecordId],[Title],[lastModified]";
                    sque += ") VALUES (";
                    // mdbId and mdbRecordId are written as text literals, while mdbName, Title and
                    // the timestamp are parameters.
                    sque += "'" + computer.mdbId.ToString() + "',";
                    sque += "@mdbName,";
                    sque += "'" + computer.mdbRecordId.ToString() + "',";
                    sque += "@Title,";
                    sque += "@lastModified";
                    sque += ");";
                    // Taken once before the command is built, so the stored timestamp is the time
                    // of this call in local time.
                    DateTime maDate = DateTime.Now;

                    SqlCommand cmd = new SqlCommand(sque);

                    // mdbName is sent as given with a fixed size of 512, without the empty-string
                    // substitution used for Title, and a longer name is cut to 512 characters.
                    cmd.Parameters.Add("@mdbName", System.Data.SqlDbType.NVarChar, 512).Value = computer.mdbName;
                    cmd.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = maDate;
                    // For Title, null or empty becomes "" with size 255; otherwise the size is
                    // (length + 1) * 2. An 8-character title, for example, gets size 18.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int nbc = computer.Title.Length;
                        nbc++;
                        cmd.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, nbc * 2).Value = computer.Title;
                    }
                    cmd.Connection = cn2;
                    cmd.ExecuteNonQuery();

                    // Run on the same command and connection, so @@Identity refers to the row just
                    // inserted by this session.
                    sque = "Select @@Identity";
                    cmd.CommandText = sque;
                    // The identity is narrowed to int. Any exception before this line leaves the
                    // result 0.
                    result = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // Logged with the method name before errorT is set, matching getStatsMDBSQL.
                AjouteDebug("insertStatsMDBSQL error=" + e.Message); 
                errorT = e.Message;
            }
            finally
            {
                if (cn2 != null)
                {
                    if (cn2.State == System.Data.ConnectionState.Open)
                    {
                        cn2.Close();
                    }
                    cn2.Dispose();
                }
            }
            return result;
        }

    }
}
