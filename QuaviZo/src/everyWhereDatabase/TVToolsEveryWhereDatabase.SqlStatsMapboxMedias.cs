/*
 * Wraps SQL Server access for five tables of the partial TVToolsEveryWhereDatabase class:
 * statsMDB, its child rows in statsMDBSub, statsDiffs, MapBox and MediasI. Every method follows
 * one pattern. It returns its default result at once unless the shared field ok equals 1, opens a
 * new SqlConnection from myConnectionString, runs its command inside try, and closes and disposes
 * the connection in finally. Each insert then runs Select @@Identity on the same command and
 * connection. Exceptions inside the try are caught and their message goes into the ref errorT, so
 * callers see false, 0 or a list holding whatever rows were read before the failure. Every read
 * maps columns by ordinal, so the code depends on each table's column order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Data.SqlServerCe;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        // stats MDB
        public bool updateStatsMDBSQL(statsMDB computer, ref string errorT)
        {
            // Overwrites Title and stamps lastModified with the local time of the call on the
            // statsMDB row whose compteur equals computer.counter. It returns true once the UPDATE
            // has run, even when no row matched, because the affected-row count is not checked.
            bool ret = false;

            // This guard repeats in every method. When ok is not 1, nothing touches the database,
            // the default result comes back and errorT is left as the caller passed it.
            if (ok != 1)
                return ret;

            // The connection is declared outside try so finally can reach it. It stays null if the
            // constructor throws, and the null check in finally covers that case.
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    // If Open throws, the catch reports the message and finally disposes a
                    // connection that never opened.
                    connection.Open();

                    // Only Title and lastModified are parameters. The row key is spliced into the
                    // text as a quoted literal, e.g. counter 15 gives WHERE (([compteur])='15').
                    string maRequete = "UPDATE statsMDB SET [Title]=@Title,[lastModified]=@lastModified WHERE (([compteur])='" + computer.counter.ToString() + "');";
                    // Local time from the application machine's clock, not UTC.
                    DateTime maDate = DateTime.Now;
                    SqlCommand kk = new SqlCommand(maRequete);

                    kk.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = maDate;
                    // A null or empty Title is stored as an empty string rather than NULL,
                    // declared with size 255.
                    if ((computer.Title == null) || (computer.Title == ""))
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        // The declared size is the length plus one, doubled. A 5-character Title
                        // gives ii = 6 and a size of 12. Every NVarChar parameter below is sized
                        // the same way.
                        int ii = computer.Title.Length;
                        ii++;
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }
                    // The command is built without a connection and is attached only here, after
                    // all parameters are in place.
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("updateStatsMDBSQL error=" + exp.Message);
                // errorT is written only on failure. A successful call leaves the caller's value
                // untouched.
                errorT = exp.Message;
            }
            finally
            {
                // This runs whether the try finished or threw, so an opened connection is closed
                // and released in both cases.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the statsMDB row whose compteur equals id, with the id written as an unquoted
        /// number. This statement touches only statsMDB. Child rows in statsMDBSub are removed
        /// through deleteStatsMDBSubSQL, which takes the parent id.
        /// </summary>
        public bool deleteStatsMDBSQL(int id, ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "DELETE FROM statsMDB WHERE ((statsMDB.compteur)=" + id.ToString() + ");";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    // true means the statement executed, not that a row existed. Deleting an
                    // unknown id also returns true.
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                // This catch only fills errorT and makes no AjouteDebug call.
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the statsMDBSub rows for one parent id, or every row when statsMDBId is 0.
        /// </summary>
        public List<statsMDBSub> getStatsMDBSubSQL(int statsMDBId, ref string errorT)
        {
            List<statsMDBSub> ret = new List<statsMDBSub>();

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string maRequete;
                    // 0 works as a wildcard, so a parent whose id is 0 cannot be queried on its
                    // own.
                    if (statsMDBId == 0)
                        maRequete = "SELECT * FROM statsMDBSub;";
                    else
                        maRequete = "SELECT * FROM statsMDBSub WHERE statsMDBSub.statsMDBId='" + statsMDBId.ToString() + "';";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    // The reader keeps the connection busy until it is closed, so no other command
                    // runs on this connection meanwhile.
                    SqlDataReader reader = kk.ExecuteReader();
                    while (reader.Read())
                    {
                        statsMDBSub xx = new statsMDBSub();
                        // SELECT * is read by position: 0 counter, 1 statsMDBId, 2 idComputer, 3
                        // startD, 4 version. A NULL column leaves the field at its default.
                        // Reordering the table's columns would shift this mapping.
                        if (!reader.IsDBNull(0))
                            xx.counter = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            xx.statsMDBId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            xx.idComputer = reader.GetInt32(2);
                        if (!reader.IsDBNull(3))
                            xx.startD = reader.GetDateTime(3);
                        if (!reader.IsDBNull(4))
                            xx.version = reader.GetInt32(4);
                        // Rows are appended in the order SQL Server returns them, which has no set
                        // order without ORDER BY.
                        ret.Add(xx);
                    }
                    // The reader is closed here, before finally closes the connection it uses.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exp)
            { 
                AjouteDebug("getStatsMDBSubSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds a statsMDBSub row with startD set to the local time of the call, ignoring any
        /// startD on computer, and returns the new identity. It returns 0 when ok is not 1 or the
        /// insert fails, so callers treat 0 as failure.
        /// </summary>
        public int insertStatsMDBSubSQL(statsMDBSub computer, ref string errorT)
        {
            int ret = 0;

            if (ok != 1)
                return 0;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // counter is left out of the column list so the database assigns it, which
                    // Select @@Identity later reads back. The three integers are quoted literals
                    // and only startD is a parameter.
                    string maRequete = "INSERT INTO statsMDBSub([statsMDBId],[idComputer],[startD],[version]";
                    maRequete += ") VALUES (";
                    // With statsMDBId 7, idComputer 12 and version 3, the text ends VALUES
                    // ('7','12',@startD,'3');
                    maRequete += "'" + computer.statsMDBId.ToString() + "',";
                    maRequete += "'" + computer.idComputer.ToString() + "',";
                    maRequete += "@startD,";
                    maRequete += "'" + computer.version.ToString() + "'";
                    maRequete += ");";

                    DateTime maDate = DateTime.Now;
                    SqlCommand kk = new SqlCommand(maRequete);

                    kk.Parameters.Add("@startD", SqlDbType.DateTime).Value = maDate;
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    // Reusing the same command on the still-open connection keeps both statements
                    // in one session, which @@Identity needs to see this insert's value. The
                    // numeric result is narrowed to int by Convert.ToInt32.
                    maRequete = "Select @@Identity";
                    kk.CommandText = maRequete;
                    ret = Convert.ToInt32(kk.ExecuteScalar());
                    kk.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("insertStatsMDBSubSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes every statsMDBSub row whose statsMDBId matches, so several rows may go at once.
        /// When none match, the method still returns true.
        /// </summary>
        public bool deleteStatsMDBSubSQL(int statsMDBId, ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "DELETE FROM statsMDBSub WHERE ((statsMDBSub.statsMDBId)=" + statsMDBId.ToString() + ");";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }


        // statsDiffs
        public List<statsDiffs> getStatsDiffsSQL(int id, int idDiff, int type, DateTime startDate, DateTime endDate, ref string errorT)
        {
            // type picks the query. 0 returns full rows for mdbId = id inside the date range. 1
            // narrows the same rows further to diffId = idDiff. 2 returns the distinct (diffId,
            // mdbId) pairs with mdbType 0 and ignores id, idDiff and both dates.
            List<statsDiffs> ret = new List<statsDiffs>();
            
            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "";
                    // Any other type leaves maRequete empty. ExecuteReader then throws, the catch
                    // sets errorT and an empty list comes back.
                    switch (type)
                    {
                        case 0:
                            // CONVERT(date, lastModified) drops the time of day and BETWEEN
                            // includes both ends. With startDate 1 March and endDate 3 March at
                            // midnight, a row stamped 3 March 18:00 converts to 3 March and is
                            // returned. A startDate of 1 March 10:00 excludes all of 1 March,
                            // because that day converts to midnight, which is earlier.
                            maRequete = "SELECT * FROM statsDiffs WHERE (mdbId='" + id.ToString() + "' AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                        case 1:
                            maRequete = "SELECT * FROM statsDiffs WHERE (mdbId='" + id.ToString() + "' AND diffId='" + idDiff.ToString() + "' AND (CONVERT(date,[lastModified]) BETWEEN @maStartDate AND @maEndDate));";
                            break;
                        case 2:
                            maRequete = "SELECT DISTINCT diffId,mdbId FROM statsDiffs WHERE mdbType=0;";
                            break;
                    }


                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    // Type 2 has no placeholders, so the two date parameters are added only for
                    // the other types.
                    if (type != 2)
                    {
                        kk.Parameters.Add("@maStartDate", SqlDbType.DateTime).Value = startDate;
                        kk.Parameters.Add("@maEndDate", SqlDbType.DateTime).Value = endDate;
                    }

                    SqlDataReader reader = kk.ExecuteReader();
                    while (reader.Read())
                    {
                        statsDiffs xx = new statsDiffs();
                        // The type 2 result has just two columns, diffId then mdbId. It is read
                        // with its own ordinals, and counter, mdbType and lastModified keep their
                        // defaults.
                        if (type == 2)
                        {
                            if (!reader.IsDBNull(0))
                                xx.diffId = reader.GetInt32(0);
                            if (!reader.IsDBNull(1))
                                xx.mdbId = reader.GetInt32(1);
                        }
                        else
                        {
                            // Full rows are read by position: counter, diffId, mdbId, mdbType,
                            // lastModified.
                            if (!reader.IsDBNull(0))
                                xx.counter = reader.GetInt32(0);
                            if (!reader.IsDBNull(1))
                                xx.diffId = reader.GetInt32(1);
                            if (!reader.IsDBNull(2))
                                xx.mdbId = reader.GetInt32(2);
                            if (!reader.IsDBNull(3))
                                xx.mdbType = reader.GetInt32(3);
                            if (!reader.IsDBNull(4))
                                xx.lastModified = reader.GetDateTime(4);
                        }
                        ret.Add(xx);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("getStatsDiffsSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Inserts one statsDiffs row using the caller's timestamp dt as lastModified, whereas the
        /// other inserts here stamp the current time. It returns the new identity, or 0 when ok is
        /// not 1 or the insert fails.
        /// </summary>
        public int insertStatsDiffsSQL(int diffId, int mdbId, int mdbType, DateTime dt, ref string errorT)
        {
            int ret = 0;

            if (ok != 1)
                return 0;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "INSERT INTO statsDiffs([diffId],[mdbId],[mdbType],[lastModified]";
                    maRequete += ") VALUES (";
                    // For diffId 4, mdbId 9 and mdbType 0, the text ends VALUES
                    // ('4','9','0',@lastModified);
                    maRequete += "'" + diffId.ToString() + "',";
                    maRequete += "'" + mdbId.ToString() + "',";
                    maRequete += "'" + mdbType.ToString() + "',";
                    maRequete += "@lastModified";
                    maRequete += ");";

                    SqlCommand kk = new SqlCommand(maRequete);

                    kk.Parameters.Add("@lastModified", SqlDbType.DateTime).Value = dt;
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    // Same command and open connection, so @@Identity reports the row just
                    // inserted.
                    maRequete = "Select @@Identity";
                    kk.CommandText = maRequete;
                    ret = Convert.ToInt32(kk.ExecuteScalar());
                    kk.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("insertStatsMDBSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears every statsDiffs row with mdbType 0, the same set whose pairs getStatsDiffsSQL
        /// lists for type 2. Rows with other mdbType values remain. It takes no key, so one call
        /// may remove many rows and still returns true when none exist.
        /// </summary>
        public bool deleteStatsDiffsSQL(ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "DELETE FROM statsDiffs WHERE mdbType=0;";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        // mapBox

        public List<mapBoxItem> getMapboxItemSQL(string param, ref string errorT)
        {
            // Returns every MapBox row when param is the empty string. Otherwise it returns only
            // the rows whose param1 equals param, compared under the column's collation.
            List<mapBoxItem> ret = new List<mapBoxItem>();

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string maRequete;
                    if (param == "")
                        maRequete = "SELECT * FROM MapBox;";
                    else
                        maRequete = "SELECT * FROM MapBox WHERE MapBox.param1=@myParam;";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    // @myParam is added only when the WHERE clause uses it. Its size of 4000 is
                    // the largest fixed NVarChar length.
                    if (param != "")
                        kk.Parameters.Add("@myParam", SqlDbType.NVarChar, 4000).Value = param;

                    SqlDataReader reader = kk.ExecuteReader();
                    while (reader.Read())
                    {
                        mapBoxItem xx = new mapBoxItem();
                        // Columns are read by position: 0 counter, 1 type, 2 to 5 param1 to
                        // param4, 6 asked, 7 last.
                        if (!reader.IsDBNull(0))
                            xx.counter = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            xx.type = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            xx.param1 = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            xx.param2 = reader.GetString(3);
                        if (!reader.IsDBNull(4))
                            xx.param3 = reader.GetString(4);
                        if (!reader.IsDBNull(5))
                            xx.param4 = reader.GetString(5);
                        if (!reader.IsDBNull(6))
                            xx.asked = reader.GetDateTime(6);
                        if (!reader.IsDBNull(7))
                            xx.last = reader.GetDateTime(7);
                        ret.Add(xx);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("getMapboxItemSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Inserts a MapBox row from type, param1 and param2 only. param3 and param4 are not in the
        /// column list. asked and last both get the local time of the call, so a fresh row has
        /// asked equal to last. It returns the new identity, or 0 when ok is not 1 or the insert
        /// fails.
        /// </summary>
        public int insertMapboxItemSQL(mapBoxItem computer, ref string errorT)
        {
            int ret = 0;

            if (ok != 1)
                return 0;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "INSERT INTO MapBox([type],[param1],[param2],[asked],[last]";
                    maRequete += ") VALUES (";
                    // type goes into the text as a quoted literal, while the strings and dates go
                    // through parameters.
                    maRequete += "'" + computer.type.ToString() + "',";
                    maRequete += "@param1,";
                    maRequete += "@param2,";
                    maRequete += "@asked,";
                    maRequete += "@lastDate";
                    maRequete += ");";

                    DateTime maDate = DateTime.Now;
                    SqlCommand kk = new SqlCommand(maRequete);

                    kk.Parameters.Add("@asked", SqlDbType.DateTime).Value = maDate;
                    kk.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = maDate;

                    // Null and empty values both end up as empty strings, so this insert never
                    // stores NULL in param1 or param2.
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length;
                        ii++;
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length;
                        ii++;
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    maRequete = "Select @@Identity";
                    kk.CommandText = maRequete;
                    // The identity comes from the second statement on the same session, as in the
                    // other inserts.
                    ret = Convert.ToInt32(kk.ExecuteScalar());
                    kk.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("insertMapboxItemSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Rewrites every column of the MapBox row whose compteur equals computer.counter. asked
        /// keeps the caller's value while last is set to the local time of the call. Passing back
        /// an object read by getMapboxItemSQL therefore preserves the stored asked date.
        /// </summary>
        public bool updateMapboxItemSQL(mapBoxItem computer, ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // For type 2 and counter 15, the literal parts read [type]='2' and WHERE
                    // (([compteur])='15'). The rest of the values are parameters.
                    string maRequete = "UPDATE MapBox SET " + " [type]='" + computer.type.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4,[asked]=@asked,[last]=@lastDate WHERE (([compteur])='" + computer.counter.ToString() + "');";
                    DateTime maDate = DateTime.Now;
                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Parameters.Add("@asked", SqlDbType.DateTime).Value = computer.asked;
                    kk.Parameters.Add("@lastDate", SqlDbType.DateTime).Value = maDate;
                    // Null and empty strings become empty strings, so an update can never set a
                    // param column back to NULL.
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length;
                        ii++;
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length;
                        ii++;
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length;
                        ii++;
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length;
                        ii++;
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    // true once the statement ran, even when no row had that compteur.
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("updateMapboxItemSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the MapBox row whose compteur equals id. Failures reach errorT only, with no
        /// AjouteDebug call.
        /// </summary>
        public bool deleteMapboxItemSQL(int id, ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "DELETE FROM MapBox WHERE ((MapBox.compteur)=" + id.ToString() + ");";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        // mediasI
        public List<TVToolsResponseMediasIEVW> getMediasIListSQL(int status, ref string errorT)
        {
            List<TVToolsResponseMediasIEVW> ret = new List<TVToolsResponseMediasIEVW>();

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // The list comes back sorted by Title, as ordered by SQL Server.
                    string maRequete = "SELECT * FROM MediasI ORDER BY MediasI.Title;";

                    SqlCommand kk = new SqlCommand(maRequete);
                    kk.Connection = connection;
                    SqlDataReader reader = kk.ExecuteReader();
                    while (reader.Read())
                    {
                        TVToolsResponseMediasIEVW xx = new TVToolsResponseMediasIEVW();
                        // Columns are read by position: compteur, idTVT, Title, filename, startD,
                        // endD, maxCount, then param1 to param4 at ordinals 7 to 10.
                        if (!reader.IsDBNull(0))
                            xx.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            xx.idTVT = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            xx.Title = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            xx.filename = reader.GetString(3);
                        if (!reader.IsDBNull(4))
                            xx.startD = reader.GetDateTime(4);
                        if (!reader.IsDBNull(5))
                            xx.endD = reader.GetDateTime(5);
                        if (!reader.IsDBNull(6))
                            xx.maxCount = reader.GetInt32(6);
                        if (!reader.IsDBNull(7))
                            xx.param1 = reader.GetString(7);
                        if (!reader.IsDBNull(8))
                            xx.param2 = reader.GetString(8);
                        if (!reader.IsDBNull(9))
                            xx.param3 = reader.GetString(9);
                        if (!reader.IsDBNull(10))
                            xx.param4 = reader.GetString(10);
                        ret.Add(xx);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exp)
            {
                AjouteDebug("getMediasIListSQL error=" + exp.Message);
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// Inserts a MediasI row and returns its identity, or 0 when ok is not 1 or the insert
        /// fails. startD and endD are written only when set. An unset date is left out of the
        /// INSERT entirely rather than written as NULL.
        /// </summary>
        public int insertMediasISQL(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            int ret = 0;

            if (ok != 1)
                return 0;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string maRequete = "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    // The column list and the VALUES list are built in parallel and must stay in
                    // the same order. With both dates set, [startD],[endD] pair with
                    // @maDate,@maDate1. With only endD set, [endD] pairs with @maDate1.
                    if (computer.startD != null)
                        maRequete += ",[startD]";
                    if (computer.endD != null)
                        maRequete += ",[endD]";
                    maRequete += ") VALUES (";
                    maRequete += "'" + computer.idTVT.ToString() + "',";
                    maRequete += "@Title,";
                    maRequete += "@filename,";
                    maRequete += "'" + computer.maxCount.ToString() + "',";
                    maRequete += "@param1,";
                    maRequete += "@param2,";
                    maRequete += "@param3,";
                    maRequete += "@param4";
                    if (computer.startD != null)
                        maRequete += ",@maDate";
                    if (computer.endD != null)
                        maRequete += ",@maDate1";
                    maRequete += ");";

                    SqlCommand kk = new SqlCommand(maRequete);
                    // Each date parameter is added under the same condition as its placeholder, so
                    // every placeholder in the text has a value.
                    if (computer.startD != null)
                        kk.Parameters.Add("@maDate", SqlDbType.DateTime).Value = (DateTime)computer.startD;
                    if (computer.endD != null)
                        kk.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = (DateTime)computer.endD;

                    // Title, filename and param1 to param4 become empty strings when null or
                    // empty. Sizes follow length plus one, doubled, e.g. a 10-character filename
                    // gets size 22.
                    if ((computer.Title == null) || (computer.Title == ""))
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.Title.Length;
                        ii++;
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }

                    if ((computer.filename == null) || (computer.filename == ""))
                        kk.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.filename.Length;
                        ii++;
                        kk.Parameters.Add("@filename", SqlDbType.NVarChar, ii * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length;
                        ii++;
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length;
                        ii++;
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length;
                        ii++;
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length;
                        ii++;
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }

                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    // Same session as the insert, so @@Identity returns this row's compteur value.
                    maRequete = "Select @@Identity";
                    kk.CommandText = maRequete;
                    ret = Convert.ToInt32(kk.ExecuteScalar());
                    kk.Dispose();
                }
            }
            catch (Exception exp)
            {
                // This catch only fills errorT and makes no AjouteDebug call.
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }
        /// <summary>
        /// Updates the MediasI row whose compteur equals computer.compteur. A null startD or endD
        /// leaves that stored date unchanged rather than clearing it. The string columns are always
        /// overwritten, with empty strings when null. It returns true once the UPDATE ran, whether
        /// or not a row matched.
        /// </summary>
        public bool saveMediasISQL(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            bool ret = false;

            if (ok != 1)
                return ret;

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // Each optional date assignment carries its own leading comma and sits between
                    // filename and maxCount, so any combination of set dates yields a valid SET
                    // list.
                    string maRequete = "UPDATE MediasI SET " + "[idTVT]=" + computer.idTVT.ToString() + ",[Title]=@Title,[filename]=@filename";
                    if (computer.startD != null)
                        maRequete += ",[startD]=@maDate";
                    if (computer.endD != null)
                        maRequete += ",[endD]=@maDate1";
                    maRequete += ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    // For compteur 8 with only startD set, the text reads
                    // ...[filename]=@filename,[startD]=@maDate,[maxCount]=... WHERE
                    // (([compteur])=8);
                    maRequete += " WHERE (([compteur])=" + computer.compteur.ToString() + ");";

                    SqlCommand kk = new SqlCommand(maRequete);
                    // Date parameters are added under the same conditions that put their
                    // placeholders into the SET list above.
                    if (computer.startD != null)
                        kk.Parameters.Add("@maDate", SqlDbType.DateTime).Value = (DateTime)computer.startD;
                    if (computer.endD != null)
                        kk.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = (DateTime)computer.endD;

                    if ((computer.Title == null) || (computer.Title == ""))
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.Title.Length;
                        ii++;
                        kk.Parameters.Add("@Title", SqlDbType.NVarChar, ii * 2).Value = computer.Title;
                    }

                    if ((computer.filename == null) || (computer.filename == ""))
                        kk.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.filename.Length;
                        ii++;
                        kk.Parameters.Add("@filename", SqlDbType.NVarChar, ii * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param1.Length;
                        ii++;
                        kk.Parameters.Add("@param1", SqlDbType.NVarChar, ii * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param2.Length;
                        ii++;
                        kk.Parameters.Add("@param2", SqlDbType.NVarChar, ii * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param3.Length;
                        ii++;
                        kk.Parameters.Add("@param3", SqlDbType.NVarChar, ii * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, 255).Value = "";
                    else
                    {
                        int ii = computer.param4.Length;
                        ii++;
                        kk.Parameters.Add("@param4", SqlDbType.NVarChar, ii * 2).Value = computer.param4;
                    }

                    kk.Connection = connection;
                    kk.ExecuteNonQuery();
                    kk.Dispose();
                    // Reached only after ExecuteNonQuery returns. Any exception skips this line
                    // and leaves ret false.
                    ret = true;
                }
            }
            catch (Exception exp)
            {
                errorT = exp.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }
    }  
}
