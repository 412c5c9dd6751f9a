/*
 * Reads and writes the Customers, MediasI, BesatLogs, Besat and Computers tables, and decodes and
 * checks an encrypted key string. Each public data method first dispatches on typeDB: 1 goes to a
 * matching CE method, 2 to a matching SQL method, and any other value runs the OleDb code inline.
 * That inline path needs ok == 1, opens its own OleDbConnection from myConnectionString, builds
 * the SQL text, reads or writes, and closes the connection in a finally block. Failures are not
 * thrown to the caller; they come back through the ref errorT string, and the return value falls
 * back to an empty list, null, false or 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        #region customers
        /// <summary>
        /// Returns customers from the OleDb database. A status of 0 returns every row ordered by
        /// LastName; any other value returns only rows with that Status, ordered by FirstName. If
        /// ok is not 1, the list comes back empty and errorT is untouched. If an exception is
        /// raised partway through, the rows read before it are still returned and errorT holds the
        /// message.
        /// </summary>
        public List<TVToolsResponseCustomerEVW> getCustomerList(int status,ref string errorT)
        {
            // typeDB 1 and 2 are handled entirely by the variant methods, so the OleDb code below
            // runs only for other values.
            if (this.typeDB == 1)
            {
                return getCustomerListCE(status, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return getCustomerListSQL(status, ref errorT);
            }
            List<TVToolsResponseCustomerEVW> responses = new List<TVToolsResponseCustomerEVW>();
            OleDbConnection dbConn = null;
            // Returns an empty list, not null, so callers can iterate the result without checking
            // it first.
            if (this.ok != 1)
                return responses;

            try
            {
                // No connection is shared between calls; each call builds and opens its own and
                // releases it in the finally block.
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "";
                    // Example: status 0 selects every customer; status 3 adds WHERE
                    // (Customers.Status=3). Because status is an int, only digits and a sign can
                    // reach the SQL text.
                    if (status == 0)
                        mySqlString = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    else
                        mySqlString = "SELECT * FROM Customers WHERE (Customers.Status=" + status.ToString() + ") ORDER BY Customers.FirstName;";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    // CloseConnection makes closing the reader close the connection too, so on the
                    // normal path the finally block finds the connection already closed and only
                    // disposes it.
                    OleDbDataReader dbReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (dbReader.Read())
                    {
                        TVToolsResponseCustomerEVW resp = new TVToolsResponseCustomerEVW();
                        // Columns are read by position, not by name, so this mapping from ordinal
                        // 0 (counter) to ordinal 23 (kodiLanguage) depends on the column order of
                        // Customers. A NULL column leaves the property at its default. A column
                        // whose type does not match the Get call throws, which ends the loop in
                        // the catch block.
                        if (!dbReader.IsDBNull(0))
                            resp.counter = dbReader.GetInt32(0);
                        if (!dbReader.IsDBNull(1))
                            resp.Title = dbReader.GetInt32(1);
                        if (!dbReader.IsDBNull(2))
                            resp.FirstName = dbReader.GetString(2);
                        if (!dbReader.IsDBNull(3))
                            resp.LastName = dbReader.GetString(3);
                        if (!dbReader.IsDBNull(4))
                            resp.Address1 = dbReader.GetString(4);
                        if (!dbReader.IsDBNull(5))
                            resp.Address2 = dbReader.GetString(5);
                        if (!dbReader.IsDBNull(6))
                            resp.Town = dbReader.GetString(6);
                        if (!dbReader.IsDBNull(7))
                            resp.Zip = dbReader.GetString(7);
                        if (!dbReader.IsDBNull(8))
                            resp.State = dbReader.GetString(8);
                        if (!dbReader.IsDBNull(9))
                            resp.Country = dbReader.GetInt32(9);
                        if (!dbReader.IsDBNull(10))
                            resp.Language = dbReader.GetInt32(10);
                        if (!dbReader.IsDBNull(11))
                            resp.Location = dbReader.GetInt32(11);
                        if (!dbReader.IsDBNull(12))
                            resp.Tariff = dbReader.GetInt32(12);
                        if (!dbReader.IsDBNull(13))
                            resp.Status = dbReader.GetInt32(13);
                        if (!dbReader.IsDBNull(14))
                            resp.PIN = dbReader.GetString(14);
                        if (!dbReader.IsDBNull(15))
                            resp.RightStart = dbReader.GetDateTime(15);
                        if (!dbReader.IsDBNull(16))
                            resp.RightEnd = dbReader.GetDateTime(16);
                        if (!dbReader.IsDBNull(17))
                            resp.LocationName = dbReader.GetString(17);
                        if (!dbReader.IsDBNull(18))
                            resp.TariffName = dbReader.GetString(18);
                        if (!dbReader.IsDBNull(19))
                            resp.customerGroup = dbReader.GetInt32(19);
                        if (!dbReader.IsDBNull(20))
                            resp.customerGroupName = dbReader.GetString(20);
                        if (!dbReader.IsDBNull(21))
                            resp.company = dbReader.GetInt32(21);
                        if (!dbReader.IsDBNull(22))
                            resp.companyName = dbReader.GetString(22);
                        if (!dbReader.IsDBNull(23))
                            resp.kodiLanguage = dbReader.GetInt32(23);
                        responses.Add(resp);
                    }
                    // Because of CloseConnection, this Close also closes dbConn.
                    dbReader.Close();
                    dbReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // errorT is overwritten here. The BesatLogs methods instead append to it with +=.
                errorT = ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            // This can be a partial list if the catch block ran, so a non-empty errorT is the only
            // sign that rows may be missing.
            return responses;
        }
        #endregion
        #region mediasi
        /// <summary>
        /// Updates the MediasI row whose compteur matches computer.compteur. Returns true once
        /// ExecuteNonQuery finishes without an exception. The affected-row count is not checked, so
        /// true is also returned when no row matches.
        /// </summary>
        public bool saveMediasI(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return saveMediasICE(computer, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return saveMediasISQL(computer, ref errorT);
            }
            bool _ret = false;
            if (this.ok != 1)
                return _ret;

            OleDbConnection dbConn = null;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    // idTVT, maxCount, compteur and any dates are written into the text directly,
                    // while Title, filename and param1 to param4 go through ? placeholders. OleDb
                    // binds ? by position, so the parameters below must be added in exactly the
                    // order the ? marks appear: Title, filename, param1, param2, param3, param4.
                    // The "@" names are only labels.
                    string mySqlString = "UPDATE MediasI SET [idTVT]=" + computer.idTVT.ToString() +
                    ",[Title]=?"+ 
                    ",[filename]=?";
                    // A date is set only when it is non-null, so a null startD or endD leaves the
                    // stored value as it was instead of clearing it. The value is written as
                    // year-month-day hours:minutes:seconds between # signs, the Access SQL
                    // delimiter for date literals.
                    if (computer.startD != null)
                    {
                        DateTime date1 = (DateTime)computer.startD;
                        string _t = date1.ToString("yyyy-MM-dd HH:mm:ss");
                        mySqlString += ",[startD]=#" + _t + "#";
                    }
                    if (computer.endD != null)
                    {
                        DateTime date1 = (DateTime)computer.endD;
                        string _t = date1.ToString("yyyy-MM-dd HH:mm:ss");
                        mySqlString += ",[endD]=#" + _t + "#";
                    }
                    // maxCount is sent as quoted text, which the database engine converts to the
                    // column's type.
                    mySqlString += ",[maxCount]='" + computer.maxCount.ToString() +
                    "',[param1]=?,[param2]=?,[param3]=?,[param4]=?";
                    mySqlString += " WHERE (([compteur])=" + computer.compteur.ToString() + ");";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);

                    // A null or empty Title is stored as an empty string, not as DB NULL, with a
                    // declared size of 255. Otherwise the size is (length + 1) * 2; for example,
                    // "News" has length 4, so _l becomes 5 and the size is 10. The other five text
                    // parameters follow the same rule.
                    if (computer.Title == null || computer.Title == "")
                        myCommand.Parameters.Add("@Title", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.Title.Length;
                        _l++;
                        myCommand.Parameters.Add("@Title", OleDbType.Char, _l * 2).Value = computer.Title;
                    }

                    if (computer.filename == null || computer.filename == "")
                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.filename.Length;
                        _l++;
                        myCommand.Parameters.Add("@filename", OleDbType.Char, _l * 2).Value = computer.filename;
                    }

                    if (computer.param1 == null || computer.param1 == "")
                        myCommand.Parameters.Add("@param1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param1.Length;
                        _l++;
                        myCommand.Parameters.Add("@param1", OleDbType.Char, _l * 2).Value = computer.param1;
                    }

                    if (computer.param2 == null || computer.param2 == "")
                        myCommand.Parameters.Add("@param2", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param2.Length;
                        _l++;
                        myCommand.Parameters.Add("@param2", OleDbType.Char, _l * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                        myCommand.Parameters.Add("@param3", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param3.Length;
                        _l++;
                        myCommand.Parameters.Add("@param3", OleDbType.Char, _l * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                        myCommand.Parameters.Add("@param4", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param4.Length;
                        _l++;
                        myCommand.Parameters.Add("@param4", OleDbType.Char, _l * 2).Value = computer.param4;
                    }

                    // The connection only has to be attached before ExecuteNonQuery, so it can be
                    // set after the parameters are added.
                    myCommand.Connection = dbConn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // This is reached only if the update ran without an exception; any failure
                    // leaves _ret false.
                    _ret = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return _ret;
        }
        public int insertMediasI(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return insertMediasICE(computer, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return insertMediasISQL(computer, ref errorT);
            }
            int _ret = 0;
            if (this.ok != 1)
                return 0;
            OleDbConnection dbConn = null;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    // The column list and the VALUES list are built in step. startD and endD are
                    // added to the columns only when non-null, and their values are appended at
                    // the end in the same order, which keeps the two lists aligned. Example:
                    // startD set and endD null gives nine columns and nine values.
                    string mySqlString = "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    if (computer.startD != null)
                        mySqlString += ",[startD]";
                    if (computer.endD != null)
                        mySqlString += ",[endD]";
                    mySqlString += ") VALUES (";
                    // idTVT and maxCount are sent as quoted text for the engine to convert.
                    mySqlString += "'" + computer.idTVT.ToString() + "',";
                    mySqlString += "?,";//computer.Title
                    mySqlString += "?,";//computer.filename
                    mySqlString += "'" + computer.maxCount.ToString() + "',";
                    mySqlString += "?,";//computer.param1
                    mySqlString += "?,";//computer.param2
                    mySqlString += "?,";//computer.param3
                    mySqlString += "?";//computer.param4
                    if (computer.startD != null)
                    {
                        DateTime date1 = (DateTime)computer.startD;
                        // Unlike saveMediasI, this format has no seconds, so inserted dates are
                        // stored to the minute.
                        string _t = date1.ToString("yyyy-MM-dd HH:mm");
                        mySqlString += ",#" + _t + "#";
                    }
                    if (computer.endD != null)
                    {
                        DateTime date1 = (DateTime)computer.endD;
                        string _t = date1.ToString("yyyy-MM-dd HH:mm");
                        mySqlString += ",#" + _t + "#";
                    }
                    mySqlString += ");";

                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    // As in saveMediasI, parameters bind to the ? marks by position, so they must
                    // be added in the order Title, filename, param1 to param4.
                    if (computer.Title == null || computer.Title == "")
                        myCommand.Parameters.Add("@Title", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.Title.Length;
                        _l++;
                        myCommand.Parameters.Add("@Title", OleDbType.Char, _l * 2).Value = computer.Title;
                    }

                    if (computer.filename == null || computer.filename == "")
                        myCommand.Parameters.Add("@filename", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.filename.Length;
                        _l++;
                        myCommand.Parameters.Add("@filename", OleDbType.Char, _l * 2).Value = computer.filename;
                    }

                    if (computer.param1 == null || computer.param1 == "")
                        myCommand.Parameters.Add("@param1", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param1.Length;
                        _l++;
                        myCommand.Parameters.Add("@param1", OleDbType.Char, _l * 2).Value = computer.param1;
                    }

                    if (computer.param2 == null || computer.param2 == "")
                        myCommand.Parameters.Add("@param2", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param2.Length;
                        _l++;
                        myCommand.Parameters.Add("@param2", OleDbType.Char, _l * 2).Value = computer.param2;
                    }
                    if (computer.param3 == null || computer.param3 == "")
                        myCommand.Parameters.Add("@param3", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param3.Length;
                        _l++;
                        myCommand.Parameters.Add("@param3", OleDbType.Char, _l * 2).Value = computer.param3;
                    }
                    if (computer.param4 == null || computer.param4 == "")
                        myCommand.Parameters.Add("@param4", OleDbType.Char, 255).Value = "";
                    else
                    {
                        int _l = computer.param4.Length;
                        _l++;
                        myCommand.Parameters.Add("@param4", OleDbType.Char, _l * 2).Value = computer.param4;
                    }
                    myCommand.Connection = dbConn;
                    myCommand.ExecuteNonQuery();
                    
                    // @@Identity returns the last autonumber generated on the current connection.
                    // That is why this query reuses the same command and the same open connection
                    // right after the INSERT.
                    mySqlString= "Select @@Identity";
                    myCommand.CommandText = mySqlString;
                    // The unboxing cast requires an Int32 value. Any other type throws into the
                    // catch block, which returns 0 even though the INSERT has already run.
                    _ret = (int)myCommand.ExecuteScalar();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return _ret;
        }
        /// <summary>
        /// Returns every MediasI row ordered by Title. Returns an empty list when ok is not 1, and
        /// a possibly partial list with errorT set if reading fails.
        /// </summary>
        public List<TVToolsResponseMediasIEVW> getMediasIList(int status, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return getMediasIListCE(status, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return getMediasIListSQL(status, ref errorT);
            }
            List<TVToolsResponseMediasIEVW> responses = new List<TVToolsResponseMediasIEVW>();
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return responses;

            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "SELECT * FROM MediasI ORDER BY MediasI.Title;";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    OleDbDataReader dbReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (dbReader.Read())
                    {
                        TVToolsResponseMediasIEVW resp = new TVToolsResponseMediasIEVW();
                        // Columns are read by position, ordinal 0 (compteur) through ordinal 10
                        // (param4), so this depends on the MediasI column order. NULL columns
                        // leave the property at its default.
                        if (!dbReader.IsDBNull(0))
                            resp.compteur = dbReader.GetInt32(0);
                        if (!dbReader.IsDBNull(1))
                            resp.idTVT = dbReader.GetInt32(1);
                        if (!dbReader.IsDBNull(2))
                            resp.Title = dbReader.GetString(2);
                        if (!dbReader.IsDBNull(3))
                            resp.filename = dbReader.GetString(3);
                        if (!dbReader.IsDBNull(4))
                            resp.startD = dbReader.GetDateTime(4);
                        if (!dbReader.IsDBNull(5))
                            resp.endD = dbReader.GetDateTime(5);
                        if (!dbReader.IsDBNull(6))
                            resp.maxCount= dbReader.GetInt32(6);
                        if (!dbReader.IsDBNull(7))
                            resp.param1= dbReader.GetString(7);
                        if (!dbReader.IsDBNull(8))
                            resp.param2= dbReader.GetString(8);
                        if (!dbReader.IsDBNull(9))
                            resp.param3= dbReader.GetString(9);
                        if (!dbReader.IsDBNull(10))
                            resp.param4= dbReader.GetString(10);
                        responses.Add(resp);
                    }
                    dbReader.Close();
                    dbReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return responses;
        }
        #endregion
        #region besatLogs
        /// <summary>
        /// Returns BesatLogs rows filtered by idME and idSEI. Unlike the customer and media lists,
        /// it returns null, not an empty list, when ok is not 1. Errors are appended to errorT
        /// rather than replacing it.
        /// </summary>
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogs(int idME, int idSEI, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return chercheBesatLogsCE(idME, idSEI, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return chercheBesatLogsSQL(idME, idSEI, ref errorT);
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return null;
            List<TVToolsResponseSubMediasIEVW> resp= new List<TVToolsResponseSubMediasIEVW>();
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "";
                    // Example: (0, 0) reads every row; (4, 0) filters on idMEI = 4 only. Any
                    // non-zero idSEI uses both filters, so (0, 5) returns rows with idMEI = 0 and
                    // idSEI = 5, not all rows with idSEI = 5.
                    if (idME == 0 && idSEI == 0)
                        mySqlString = "SELECT * FROM BesatLogs;";
                    else if (idSEI == 0)
                        mySqlString = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=" + idME.ToString() + ");";
                    else
                        mySqlString = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=" + idME.ToString() + ") AND ((BesatLogs.idSEI)=" + idSEI.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    OleDbDataReader dbReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (dbReader.Read())
                    {
                        TVToolsResponseSubMediasIEVW res = new TVToolsResponseSubMediasIEVW();
                        // Fields are filled by column position only, so the values placed in
                        // idMediasI, idComputer, startD and maxCount follow the BesatLogs column
                        // order, not these property names.
                        if (!dbReader.IsDBNull(0))
                            res.compteur = dbReader.GetInt32(0);
                        if (!dbReader.IsDBNull(1))
                            res.idMediasI = dbReader.GetInt32(1);
                        if (!dbReader.IsDBNull(2))
                            res.idComputer= dbReader.GetInt32(2);
                        if (!dbReader.IsDBNull(3))
                            res.startD= dbReader.GetDateTime(3);
                        if (!dbReader.IsDBNull(4))
                            res.maxCount = dbReader.GetInt32(4);
                        resp.Add(res);
                    }
                    dbReader.Close();
                    dbReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // += keeps whatever text the caller already had in errorT, so callers that reuse
                // the string should clear it first.
                errorT += ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return resp;
        }
        /// <summary>
        /// Appends one row to BesatLogs for the given ids, date and mode. There is no result; a
        /// failure is reported only by text appended to errorT.
        /// </summary>
        public void metBesatLogs(int idME,int idSEI, DateTime dt, int mode, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                metBesatLogsCE(idME, idSEI, dt, mode, ref errorT);
                return;
            }
            else if (this.typeDB == 2)
            {
                metBesatLogsSQL(idME, idSEI, dt, mode, ref errorT);
                return;
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return ;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (" +
                        "'" + idME.ToString() + "'," +
                        "'" + idSEI.ToString() + "',";
                    // The date is written to the minute, so seconds in dt are dropped.
                    string _t = dt.ToString("yyyy-MM-dd HH:mm");
                    mySqlString += "#" + _t + "#,";
                    // The ids and mode are written as quoted text that the engine converts to the
                    // column types.
                    mySqlString += "'" + mode.ToString() + "');";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                // A return inside try still runs the finally block, so the connection is closed on
                // this path too.
                return ;
            }
            catch (Exception ex)
            {
                errorT += ex.Message;
                return ;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
        }
        #endregion
        #region besat
        /// <summary>
        /// Writes nbreP and nbreR for the (idME, idSEI) pair. If a Besat row for the pair exists,
        /// it is updated through its compteur key; otherwise a new row is inserted. There is no
        /// return value, and errorT is overwritten on failure.
        /// </summary>
        public void metBesatInfos(int mode, int idME, int nbreP,int idSEI, int nbreR, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                metBesatInfosCE(mode, idME, nbreP, idSEI, nbreR, ref errorT);
                return;
            }
            else if (this.typeDB == 2)
            {
                metBesatInfosSQL(mode, idME, nbreP, idSEI, nbreR, ref errorT);
                return;
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return ;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    int _ret = 0;
                    string mySqlString = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    // This reader does not use CloseConnection, because the same connection is
                    // needed for the UPDATE or INSERT that follows. The reader is closed first in
                    // both branches because an OleDb connection cannot run a command while a
                    // reader is still open on it.
                    OleDbDataReader dbReader = myCommand.ExecuteReader();
                    if (dbReader.Read())
                    {
                        _ret = 0;
                        // Ordinal 0 is taken as the row's compteur key. If several rows match the
                        // pair, only the first one read is updated. A NULL or zero key skips the
                        // update and sets errorT instead.
                        if (!dbReader.IsDBNull(0))
                            _ret= dbReader.GetInt32(0);
                        dbReader.Close();
                        if (_ret != 0)
                        {
                            // The UPDATE uses the compteur read above, not the idMEI/idSEI pair,
                            // so exactly that row's counters change.
                            mySqlString="UPDATE Besat SET Besat.[nbreP]='" + nbreP.ToString() +
                                "', Besat.[nbreR]='" + nbreR.ToString() + "' WHERE ((Besat.compteur)=" + _ret.ToString() + ");";
                            OleDbCommand myCommand2 = new OleDbCommand(mySqlString);
                            myCommand2.Connection = dbConn;
                            myCommand2.ExecuteNonQuery();
                            myCommand2.Dispose();
                        }
                        else
                        {
                            errorT = "metBesatInfos: cannot find compteur!";
                        }
                    }
                    else
                    {
                        // No row exists for the pair, so a new one is created with both counts.
                        dbReader.Close();
                        mySqlString = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (" +
                        "'" + idME.ToString() + "'," +
                        "'" + idSEI.ToString() + "'," +
                        "'" + nbreP.ToString() + "'," +
                        "'" + nbreR.ToString() + "');";
                        OleDbCommand myCommand2 = new OleDbCommand(mySqlString);
                        myCommand2.Connection = dbConn;
                        myCommand2.ExecuteNonQuery();
                        myCommand2.Dispose();
                    }
                }
                return ;
            }
            catch (Exception ex)
            {
                errorT= ex.Message;
                return ;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
        }
        /// <summary>
        /// Looks up the Besat row for (idME, idSEI). Returns true when a row exists, and then
        /// copies its nbreP and nbreR into the ref arguments. When no row exists, or a value cannot
        /// be parsed, the caller's value is left unchanged.
        /// </summary>
        public bool chercheBesatInfos(int mode, int idME, ref int nbreP,int idSEI, ref int nbreR,ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return chercheBesatInfosCE(mode, idME, ref nbreP, idSEI, ref nbreR, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return chercheBesatInfosSQL(mode, idME, ref nbreP, idSEI , ref nbreR, ref errorT);
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return false;
            bool _ret = false;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    OleDbDataReader dbReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (dbReader.Read())
                    {
                        _ret = true;
                        // These columns are read by name rather than by position. A NULL value
                        // becomes "" through ToString, Int32.Parse throws on it, and the empty
                        // catch leaves nbreP as passed in while the method still returns true.
                        string _t = dbReader["nbreP"].ToString();
                        try
                        {
                            nbreP = Int32.Parse(_t);
                        }
                        catch { }
                        _t = dbReader["nbreR"].ToString();
                        try
                        {
                            nbreR = Int32.Parse(_t);
                        }
                        catch { }
                    }
                    dbReader.Close();
                    dbReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT= ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return _ret;
        }
        /// <summary>
        /// Returns nbreP/nbreR pairs for one idSEI, optionally limited to the idME values in ids.
        /// Rows stored with idSEI = 0 act as defaults for any idME that has no row of its own.
        /// Returns null when ok is not 1, and an empty or partial list with errorT set on failure.
        /// </summary>
        public List<besatResult> chercheBesatInfosFull(int idSEI, List<int> ids, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return chercheBesatInfosFullCE(idSEI, ids, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return chercheBesatInfosFullSQL(idSEI, ids, ref errorT);
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return null;

            List<besatResult> resp = new List<besatResult>();
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "SELECT * FROM Besat WHERE ((Besat.idSEI)=" + idSEI.ToString() + ");";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    // There is no CloseConnection here because the second query below must run on
                    // the same connection after this reader is closed.
                    OleDbDataReader dbReader = myCommand.ExecuteReader();
                    while (dbReader.Read())
                    {
                        besatResult r = new besatResult();
                        
                        // A value that fails to parse leaves that field at whatever besatResult's
                        // construction gave it, and the row is still added.
                        string _t = dbReader["nbreP"].ToString();
                        try
                        {
                            r.nbreP = Int32.Parse(_t);
                        }
                        catch { }
                        _t = dbReader["nbreR"].ToString();
                        try
                        {
                            r.nbreR = Int32.Parse(_t);
                        }
                        catch { }
                        _t = dbReader["idMEI"].ToString();
                        try
                        {
                            r.idME = Int32.Parse(_t);
                        }
                        catch { }
                        bool b1 = false;
                        // A null or empty ids accepts every row. Otherwise the row is kept only if
                        // its idME appears in ids. Example: with ids {4, 7}, rows with idMEI 7 are
                        // kept and rows with idMEI 5 are dropped.
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == r.idME)
                                {
                                    b1 = true;
                                    break;
                                }
                            }
                        }
                        else
                            b1 = true;
                        if (b1)
                        {
                            resp.Add(r);
                        }
                    }
                    dbReader.Close();
                    //recherche idSEI==0!!!
                    mySqlString = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";
                    myCommand = new OleDbCommand(mySqlString);
                    myCommand.Connection = dbConn;
                    // This reader does use CloseConnection, since the connection is no longer
                    // needed after it.
                    dbReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (dbReader.Read())
                    {
                        besatResult r = new besatResult();

                        string _t = dbReader["nbreP"].ToString();
                        try
                        {
                            r.nbreP = Int32.Parse(_t);
                            // For default rows nbreR is copied from nbreP, and the stored nbreR
                            // column is not read. If nbreP fails to parse, both fields stay at
                            // their initial values.
                            r.nbreR = r.nbreP;
                        }
                        catch { }
                        _t = dbReader["idMEI"].ToString();
                        try
                        {
                            r.idME = Int32.Parse(_t);
                        }
                        catch { }
                        bool b1 = false;
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == r.idME)
                                {
                                    b1 = true;
                                    break;
                                }
                            }
                        }
                        else
                            b1 = true;
                        if (b1)
                        {
                            // The duplicate check runs against everything already in resp,
                            // including defaults added earlier in this loop. So when several idSEI
                            // = 0 rows share an idME, only the first one read is kept.
                            if (resp.Count > 0)
                            {
                                for (int t = 0; t < resp.Count; t++)
                                {
                                    if (resp[t].idME == r.idME)
                                    {
                                        b1 = false;
                                        break;
                                    }
                                }
                            }
                            if (b1)
                            {
                                resp.Add(r);
                            }
                        }
                    }
                            dbReader.Close();
                    dbReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                    dbConn.Dispose();
                }
            }
            return resp;
        }
        #endregion
        #region diffuseur

        /// <summary>
        /// Looks up Computers rows whose Level equals scheduleLevel. Returns counterID of the first
        /// row read and sets name to that row's PCName. nbre is incremented once for every matching
        /// row and is added to the caller's value, not reset. Example: nbre passed as 0 with three
        /// matching rows ends at 3. With no matches the result is 0 and name is unchanged. With no
        /// ORDER BY, which row counts as first depends on the order the database returns.
        /// </summary>
        public int chercheDiffuseurForCurrentScheduleLevel(int scheduleLevel, ref string name,ref int nbre, ref string errorT)
        {
            if (this.typeDB == 1)
            {
                return chercheDiffuseurForCurrentScheduleLevelCE(scheduleLevel, ref name, ref nbre, ref errorT);
            }
            else if (this.typeDB == 2)
            {
                return chercheDiffuseurForCurrentScheduleLevelSQL(scheduleLevel, ref name, ref nbre, ref errorT);
            }
            OleDbConnection dbConn = null;
            if (this.ok != 1)
                return  0;
            int _ret = 0;
            try
            {
                dbConn = new OleDbConnection(this.myConnectionString);
                if (dbConn != null)
                {
                    dbConn.Open();
                    string mySqlString = "SELECT * FROM Computers WHERE ((Computers.Level)=" + scheduleLevel.ToString() + ");";
                    OleDbCommand myCommand = new OleDbCommand(mySqlString);
                    myCommand.CommandType = CommandType.Text;
                    myCommand.Connection = dbConn;
                    // There is no CloseConnection, so the connection stays open until the finally
                    // block closes it.
                    OleDbDataReader dbReader = myCommand.ExecuteReader();
                    bool b1 = true;
                    while (dbReader.Read())
                    {
                        if (b1)
                        {
                            b1 = false;
                            try
                            {
                                // myIntParse already turns null, empty or unparsable text into 0
                                // without throwing. This catch is reached only if reading the
                                // counterID column itself fails.
                                _ret = myIntParse(dbReader["counterID"].ToString());
                            }
                            catch (Exception ex)
                            {
                                errorT = "chercheDiffuseurForCurrentScheduleLevel: error in Parse " + ex.Message;
                            }
                            name = dbReader["PCName"].ToString();
                        }
                        nbre = nbre + 1;
                        
                    }
                    dbReader.Close();
                    dbReader.Dispose();
                }
                // Returns from inside try; the finally block still closes the connection.
                return _ret;
            }
            catch (Exception ex)
            {
                errorT = "chercheDiffuseurForCurrentScheduleLevel " + ex.Message;
                return _ret;
            }
            finally
            {
                if (dbConn != null)
                {
                    if (dbConn.State == ConnectionState.Open)
                    {
                        dbConn.Close();
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Decrypts key and expects the plain text to end with ",&lt;checksum&gt;". The checksum
        /// must equal calculeHash of everything before that last comma. The rest is then split into
        /// name, var1, var2, var3, sv1, sv2 and sv3. All outputs are cleared first. Returns true
        /// only when all six separating commas are found.
        /// </summary>
        public bool extraitMatru(string key, ref string name,ref string var1, ref string var2, ref string var3, ref string sv1, ref string sv2, ref string sv3,ref string errorT)
        {
            bool _b = false;
            name = "";
            var1 = "";
            var2 = "";
            var3 = "";
            sv1 = "";
            sv2 = "";
            sv3 = "";
            try
            {
                if (key != "")
                {
                    string _s = CryptorEngine.Decrypt(key, true);
                    if (_s != null && _s.Length > 0)
                    {
                        // LastIndexOf makes the checksum the text after the final comma, so commas
                        // can appear inside the fields. ushort.Parse limits it to 0 to 65535; text
                        // that is not a number, or is out of that range, throws to the outer
                        // catch, which sets errorT and returns false.
                        int _e = _s.LastIndexOf(',');
                        if (_e != -1)
                        {
                            uint _hash = (uint)(ushort.Parse(_s.Substring(_e + 1)));
                            _s = _s.Substring(0, _e);
                            // The checksum covers the separating commas too. Example: the payload
                            // "ab,c" sums 97 + 98 + 44 + 99 = 338, so the decrypted text must be
                            // "ab,c,338".
                            if (this.calculeHash(_s) == _hash)
                            {
                                try
                                {
                                    // Each step takes the text up to the next comma and continues
                                    // after it. A comma at position 0 leaves that output as "".
                                    // Example: "n,a,b,c,d,e,f" gives name "n", var1 "a" and so on,
                                    // up to sv3 "f". sv3 takes everything after the sixth comma,
                                    // including any further commas. With fewer commas, the fields
                                    // found so far stay filled but the result is false.
                                    _e = _s.IndexOf(',');
                                    if (_e != -1)
                                    {
                                        if (_e != 0)
                                            name = _s.Substring(0, _e);
                                        _s = _s.Substring(_e + 1);
                                        _e = _s.IndexOf(',');
                                        if (_e != -1)
                                        {
                                            if (_e != 0)
                                                var1 = _s.Substring(0, _e);
                                            _s = _s.Substring(_e + 1);
                                            _e = _s.IndexOf(',');
                                            if (_e != -1)
                                            {
                                                if (_e != 0)
                                                    var2 = _s.Substring(0, _e);
                                                _s = _s.Substring(_e + 1);
                                                _e = _s.IndexOf(',');
                                                if (_e != -1)
                                                {
                                                    if (_e != 0)
                                                        var3 = _s.Substring(0, _e);
                                                    _s = _s.Substring(_e + 1);
                                                    _e = _s.IndexOf(',');
                                                    if (_e != -1)
                                                    {
                                                        if (_e != 0)
                                                            sv1 = _s.Substring(0, _e);
                                                        _s = _s.Substring(_e + 1);
                                                        _e = _s.IndexOf(',');
                                                        if (_e != -1)
                                                        {
                                                            if (_e != 0)
                                                                sv2 = _s.Substring(0, _e);
                                                            sv3 = _s.Substring(_e + 1);
                                                            _b = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                            else
                                name = "Bad Hash";
                        }
                        else
                            name = "no ',' !!!";
                    }
                    else
                        name = "decrypt problem";
                }
                else
                    name = "no datas";
            }
            catch (Exception ex)
            {
                errorT = "Error extraitMatru:" + ex.Message.ToString();
            }
            return _b;
        }
        /// <summary>
        /// Adds up the UTF-16 code unit values of name as an unsigned int; null or empty gives 0.
        /// Example: "AB" gives 65 + 66 = 131. Character order does not matter, so "BA" gives the
        /// same sum.
        /// </summary>
        public uint calculeHash(string name)
        {
            if (name == null || name.Length == 0) return 0;
            uint _ret = 0;
            int _l = name.Length;
            for (int i = 0; i < _l; i++)
            {
                // C# arithmetic is unchecked by default, so a sum past uint.MaxValue wraps around
                // instead of throwing.
                _ret += (uint)name[i];
            }
            return _ret;
        }
        /// <summary>
        /// Parses with Int32.Parse and returns 0 for null, empty, non-numeric or out-of-range
        /// input. A returned 0 therefore cannot be told apart from a real "0".
        /// </summary>
        public int myIntParse(string source)
        {
            if (source == null || source == "") return 0;
            try
            {
                return Int32.Parse(source);
            }
            catch { }
            return 0;
        }
    }
}
