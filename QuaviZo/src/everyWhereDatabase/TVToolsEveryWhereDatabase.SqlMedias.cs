/*
 * Reads and writes the SQL Server tables behind media entries (MediasInfo), play logs (BesatLogs),
 * per-screen counters (Besat), computers (Computers) and company options (mainOptions), and
 * creates tables and columns that are missing. Each data method builds its own SqlConnection from
 * myConnectionString, runs one or two commands, and closes the connection in a finally block. Most
 * failures are caught and reported through the ref errorT string rather than thrown. The shared ok
 * field sets the call order: chargeOptionsSQL sets it to 1 once it has loaded an options row, and
 * until then the media, log, counter and computer methods return early with an empty list, null,
 * 0, false or nothing. The schema helpers do not check ok; they work on an open connection the
 * caller owns, and createFieldSQL appends columns after the key that createTableSQL makes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        /// <summary>
        /// Removes MediasInfo rows with a single DELETE on a fresh connection, with mode choosing
        /// between a date-based purge and emptying the whole table. A failure is written both to
        /// errorT and to the debug log, and on success errorT keeps whatever the caller passed in.
        /// </summary>
        public void deleteMediasInfoSQL(ref string errorT,int mode)
        {
            // Nothing is done until chargeOptionsSQL has loaded an options row and set ok to 1.
            if (ok != 1)
            {
                // Returning here leaves errorT untouched, so errorT alone cannot tell the caller
                // whether this skip happened or the delete succeeded.
                return;
            }
            string myConnStringSQL = myConnectionString;
            // conn starts as null so the finally block can tell whether a connection was ever
            // created before it tries to close and dispose it.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    string query = "DELETE FROM MediasInfo;";
                    if (mode == 1)
                    {
                        query = "DELETE FROM MediasInfo WHERE MediasInfo.startD<@maDate;";
                    }
                    SqlCommand command = new SqlCommand(query);
                    // Mode 1 purges only entries whose start is more than 15 days before the local
                    // clock. Any other mode empties the table.
                    if (mode == 1)
                    {
                        // For example, a purge run at noon on the 20th removes rows starting
                        // before noon on the 5th.
                        DateTime date = DateTime.Now;
                        date = date.AddDays(-15);
                        // The cutoff is bound as a typed DateTime parameter, so no date text
                        // format is involved. Rows whose startD is NULL make the comparison
                        // unknown rather than true, so the purge never removes them.
                        command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date;
                    }
                    command.Connection = conn;
                    // The affected-row count from ExecuteNonQuery is discarded, so the caller
                    // cannot learn how many entries were deleted.
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Only the delete and the media list write to the debug log; the other methods
                // report through errorT alone.
                AjouteDebug("deleteMediasInfoSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                // This runs on success and on failure alike. The State check skips Close when Open
                // never succeeded, and Dispose releases the connection in either case.
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return;
        }
        /// <summary>
        /// Returns every MediasInfo row as a TVToolsResponseMediasInfoEVW, sorted by startD, on its
        /// own connection. If an exception occurs partway through, the rows read so far are still
        /// returned, along with the message in errorT and in the debug log.
        /// </summary>
        public List<TVToolsResponseMediasInfoEVW> getMediasInfoListSQL(int status, ref string errorT)
        {
            // The list is created before the ok check, so even the not-ready path returns an empty
            // list and not null.
            List<TVToolsResponseMediasInfoEVW> oneC = new List<TVToolsResponseMediasInfoEVW>();
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return oneC;
            }
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();
                    // Fields are read by ordinal, so the table's physical column order must stay
                    // compteur, idTVT, Title, filename, startD, endD, maxCount, param1..param4.
                    // createFieldSQL only appends columns at the end, which keeps these ordinals.
                    SqlCommand command = new SqlCommand("SELECT * FROM MediasInfo ORDER BY MediasInfo.startD;");
                    command.Connection = conn;
                    // The reader keeps the connection busy until it is closed, so no other command
                    // may run on conn inside this loop.
                    SqlDataReader dataR = command.ExecuteReader();
                    while (dataR.Read())
                    {
                        TVToolsResponseMediasInfoEVW oneMera = new TVToolsResponseMediasInfoEVW();
                        // A NULL column leaves the object's default value in place instead of
                        // overwriting it.
                        if (!dataR.IsDBNull(0))
                        {
                            // GetInt32, GetString and GetDateTime do not convert between types.
                            // Each column's SQL type must therefore match: an int for compteur,
                            // idTVT and maxCount, a character type for the text columns, and
                            // datetime for the two dates.
                            oneMera.compteur = dataR.GetInt32(0);
                        }
                        if (!dataR.IsDBNull(1))
                        {
                            oneMera.idTVT = dataR.GetInt32(1);
                        }
                        if (!dataR.IsDBNull(2))
                        {
                            oneMera.Title = dataR.GetString(2);
                        }
                        if (!dataR.IsDBNull(3))
                        {
                            oneMera.filename = dataR.GetString(3);
                        }
                        if (!dataR.IsDBNull(4))
                        {
                            // startD and endD are nullable on the object. When one is left null
                            // here and the object is passed back to insertMediasInfoSQL or
                            // saveMediasInfoSQL, that date is left out of the statement.
                            oneMera.startD = dataR.GetDateTime(4);
                        }
                        if (!dataR.IsDBNull(5))
                        {
                            oneMera.endD = dataR.GetDateTime(5);
                        }
                        if (!dataR.IsDBNull(6))
                        {
                            oneMera.maxCount = dataR.GetInt32(6);
                        }
                        if (!dataR.IsDBNull(7))
                        {
                            oneMera.param1 = dataR.GetString(7);
                        }
                        if (!dataR.IsDBNull(8))
                        {
                            oneMera.param2 = dataR.GetString(8);
                        }
                        if (!dataR.IsDBNull(9))
                        {
                            oneMera.param3 = dataR.GetString(9);
                        }
                        if (!dataR.IsDBNull(10))
                        {
                            oneMera.param4 = dataR.GetString(10);
                        }
                        oneC.Add(oneMera);
                    }
                    // The reader is closed before the finally block closes the connection.
                    dataR.Close();
                    // The reader is disposed only on the success path. If an exception occurs, the
                    // finally block's closing of the connection ends the reader along with it.
                    dataR.Dispose();
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getMediasInfoListSQL error=" + ex.Message);
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return oneC;
        }
        /// <summary>
        /// Adds one MediasInfo row built from the object's fields and returns the new compteur key.
        /// It returns 0 when ok is not 1 or when any step throws. The compteur value in the
        /// argument is not used, because the identity column assigns the key.
        /// </summary>
        public int insertMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            // On every failure path 0 remains the result. Tables made by createTableSQL number
            // their keys from 1, so 0 never matches a real row there.
            int num = 0;
            if (ok != 1)
            {
                return 0;
            }
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    // The column list and the VALUES list are built in step. The optional date
                    // columns go at the end of both, so each column lines up with its value by
                    // position.
                    string query = "INSERT INTO MediasInfo([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    // A null startD or endD drops the column from the INSERT, so the database
                    // default (or NULL) applies instead.
                    if (computer.startD != null)
                    {
                        query += ",[startD]";
                    }
                    if (computer.endD != null)
                    {
                        query += ",[endD]";
                    }
                    query += ") VALUES (";
                    // As with maxCount below, idTVT is sent as quoted number text, and SQL Server
                    // converts it to the column type.
                    query += "'" + computer.idTVT.ToString() + "',";
                    // The text columns go through named parameters, so quotes or other characters
                    // in their content do not change the statement.
                    query += "@Title,";
                    query += "@filename,";
                    // maxCount is sent as quoted text and converted by SQL Server to the column
                    // type.
                    query += "'" + computer.maxCount.ToString() + "',";
                    query += "@param1,";
                    query += "@param2,";
                    query += "@param3,";
                    query += "@param4";
                    // The same null tests that chose the date columns choose these placeholders,
                    // so each added column gets exactly one value.
                    if (computer.startD != null)
                    {
                        query += ",@maDate";
                    }
                    if (computer.endD != null)
                    {
                        query += ",@maDate1";
                    }
                    query += ");";
                    SqlCommand command = new SqlCommand(query);
                    if (computer.startD != null)
                    {
                        // Each placeholder written into the text needs a parameter of the same
                        // name. Without one, the server rejects the statement because of an
                        // undeclared variable, so these tests must mirror the ones that built the
                        // query.
                        command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    }
                    if (computer.endD != null)
                    {
                        command.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;
                    }
                    // Null and empty text are both written as an empty string, never as NULL.
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        // An empty value is sent with a fixed declared size of 255, while a
                        // non-empty value gets a size computed from its length in the else branch.
                        command.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        // The parameter size is twice the length plus one. For example, a
                        // 10-character title gives size 22.
                        int len = computer.Title.Length;
                        len++;
                        // For NVarChar the size counts characters, so length plus one, doubled, is
                        // always larger than the value and the parameter never cuts it short.
                        command.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.Title;
                    }
                    if ((computer.filename == null) || (computer.filename == ""))
                    {
                        command.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;
                        command.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.filename;
                    }
                    // param1 through param4 use the same null-or-empty rule and the same size
                    // formula as Title and filename.
                    if ((computer.param1 == null) || (computer.param1 == ""))
                    {
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                    {
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                    {
                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;
                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                    {
                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;
                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param4;
                    }
                    command.Connection = conn;
                    // If this throws, the catch fills errorT, num stays 0 and the identity read
                    // below never runs.
                    command.ExecuteNonQuery();

                    // @@Identity is read on the same still-open connection right after the INSERT,
                    // so it gives the key of this row. If the INSERT throws, this is skipped and
                    // num stays 0.
                    query = "Select @@Identity";
                    // The command and the connection are reused, so the SELECT runs in the same
                    // session as the INSERT it follows.
                    command.CommandText = query;
                    // SQL Server returns @@Identity as a decimal value, and Convert.ToInt32 turns
                    // it into the int key. For example, a new row numbered 57 comes back as 57.
                    num = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return num;
        }
        /// <summary>
        /// Overwrites the MediasInfo row whose compteur matches the object and returns true once
        /// the UPDATE has run without an exception. The text fields follow the same null-or-empty
        /// and sizing rules as insertMediasInfoSQL, so a null Title is stored as an empty string
        /// rather than kept as it was.
        /// </summary>
        public bool saveMediasInfoSQL(TVToolsResponseMediasInfoEVW computer, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            bool okey = false;
            if (ok != 1)
            {
                return okey;
            }
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    // idTVT is placed in the text as a bare number here, while the insert quotes
                    // it. In both cases the server receives a numeric value.
                    string query = "UPDATE MediasInfo SET [idTVT]=" + computer.idTVT.ToString() + ",[Title]=@Title,[filename]=@filename";
                    // A null date is left out of the SET list, so the stored value is kept rather
                    // than cleared.
                    if (computer.startD != null)
                    {
                        query += ",[startD]=@maDate";
                    }
                    if (computer.endD != null)
                    {
                        query += ",[endD]=@maDate1";
                    }
                    // maxCount is quoted number text that the server converts. The four param
                    // columns are always in the SET list, so every save overwrites them, even with
                    // empty strings.
                    query += ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=@param1,[param2]=@param2,[param3]=@param3,[param4]=@param4";
                    // compteur selects the row. If no row matches, nothing is updated but okey
                    // still becomes true.
                    query += " WHERE (([compteur])=" + computer.compteur.ToString() + ");";
                    SqlCommand command = new SqlCommand(query);
                    // These date parameters match the optional SET items above one for one,
                    // following the same rule as in the insert.
                    if (computer.startD != null)
                    {
                        command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = computer.startD.Value;
                    }
                    if (computer.endD != null)
                    {
                        command.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = computer.endD.Value;
                    }
                    if ((computer.Title == null) || (computer.Title == ""))
                    {
                        command.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len++;
                        command.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.Title;
                    }
                    if ((computer.filename == null) || (computer.filename == ""))
                    {
                        command.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len++;
                        command.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.filename;
                    }
                    if ((computer.param1 == null) || (computer.param1 == ""))
                    {
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len++;
                        command.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param1;
                    }
                    if ((computer.param2 == null) || (computer.param2 == ""))
                    {
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len++;
                        command.Parameters.Add("@param2", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param2;
                    }
                    if ((computer.param3 == null) || (computer.param3 == ""))
                    {
                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len++;
                        command.Parameters.Add("@param3", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param3;
                    }
                    if ((computer.param4 == null) || (computer.param4 == ""))
                    {
                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len++;
                        command.Parameters.Add("@param4", System.Data.SqlDbType.NVarChar, len * 2).Value = computer.param4;
                    }
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                    // This line is reached only if ExecuteNonQuery did not throw, so false means
                    // the gate was closed or an exception occurred.
                    okey = true;
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return okey;

        }
        /// <summary>
        /// Reads BesatLogs rows, filtered by the two ids as described below, into
        /// TVToolsResponseSubMediasIEVW objects. There is no ORDER BY, so the rows come back in
        /// whatever order the server chooses.
        /// </summary>
        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogsSQL(int idME, int idSEI, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                // Here a not-ready state returns null, while getMediasInfoListSQL returns an empty
                // list, so callers must handle both.
                return null;
            }
            // The list is allocated after the ok check. So null means the gate was closed, while
            // an empty list means either no match or an exception before the first row was read.
            List<TVToolsResponseSubMediasIEVW> oneBL = new List<TVToolsResponseSubMediasIEVW>();
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    string query = "";
                    // Both ids 0 returns every log. idSEI 0 filters by idMEI only. A nonzero idSEI
                    // with idME 0 matches only rows whose idMEI is 0, not all of them.
                    if ((idME == 0) && (idSEI == 0))
                    {
                        query = "SELECT * FROM BesatLogs;";
                    }
                    else
                    {
                        if (idSEI == 0)
                        {
                            // The ids are placed into the text as number strings. An int's text is
                            // only digits and an optional minus sign, so it forms a valid numeric
                            // literal.
                            query = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=" + idME.ToString() + ");";
                        }
                        else
                        {
                            query = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=" + idME.ToString() + ") AND ((BesatLogs.idSEI)=" + idSEI.ToString() + "));";
                        }
                    }
                    SqlCommand command = new SqlCommand(query);
                    command.Connection = conn;
                    SqlDataReader datar = command.ExecuteReader();
                    while (datar.Read())
                    {
                        // Ordinals follow the BesatLogs column order written by metBesatLogsSQL:
                        // idSEI lands in idComputer, dateDiff in startD and mode in maxCount.
                        TVToolsResponseSubMediasIEVW besatLog = new TVToolsResponseSubMediasIEVW();
                        if (!datar.IsDBNull(0))
                        {
                            besatLog.compteur = datar.GetInt32(0);
                        }
                        if (!datar.IsDBNull(1))
                        {
                            besatLog.idMediasI = datar.GetInt32(1);
                        }
                        if (!datar.IsDBNull(2))
                        {
                            besatLog.idComputer = datar.GetInt32(2);
                        }
                        if (!datar.IsDBNull(3))
                        {
                            // dateDiff is read with GetDateTime, so the column must be a datetime.
                            // It holds the value that metBesatLogsSQL binds as a DateTime
                            // parameter.
                            besatLog.startD = datar.GetDateTime(3);
                        }
                        if (!datar.IsDBNull(4))
                        {
                            // mode is read as an int, although metBesatLogsSQL writes it as quoted
                            // text; the server has already converted that text to the column type
                            // when the row was stored.
                            besatLog.maxCount = datar.GetInt32(4);
                        }
                        oneBL.Add(besatLog);
                    }
                    datar.Close();
                    datar.Dispose();

                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return oneBL;
        }
        /// <summary>
        /// Appends one BesatLogs row on each call. There is no duplicate check, so two calls with
        /// the same values store two rows. compteur is not in the column list and is assigned by
        /// the table's identity.
        /// </summary>
        public void metBesatLogsSQL(int idME, int idSEI, DateTime dt, int mode, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return;
            }
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    // chercheBesatLogsSQL reads these columns by ordinal, so the table must
                    // physically hold compteur followed by idMEI, idSEI, dateDiff and mode in that
                    // order.
                    string query = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (";
                    // idME, idSEI and mode are sent as quoted number text and converted by the
                    // server to the column types.
                    query += "'" + idME.ToString() + "',";
                    query += "'" + idSEI.ToString() + "',";
                    query += "@maDate,";
                    query += "'" + mode.ToString() + "');";
                    SqlCommand command = new SqlCommand(query);
                    // The time is bound as a typed DateTime, so it is stored without any
                    // dependence on culture-specific date text.
                    command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return;
        }
        /// <summary>
        /// Stores the nbreP and nbreR counters for one idMEI and idSEI pair. It updates the row
        /// that already exists, or inserts a new one when none does. The SELECT and the following
        /// write are separate statements on the same connection.
        /// </summary>
        public void metBesatInfosSQL(int mode, int idME, int nbreP, int idSEI, int nbreR, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return;
            }
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    string query = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    SqlCommand commandS = new SqlCommand(query);
                    commandS.Connection = conn;
                    SqlDataReader dataR = commandS.ExecuteReader();
                    // Only the first matching row is looked at, so if duplicates exist for the
                    // same idMEI and idSEI, the others are never updated.
                    if (dataR.Read())
                    {
                        int compteur = 0;
                        if (!dataR.IsDBNull(0))
                        {
                            // Column 0 is taken as compteur, so the Besat table's key must be its
                            // first column, which is where createTableSQL puts it.
                            compteur = dataR.GetInt32(0);
                        }
                        // The reader must be closed before commandU runs, because a SqlConnection
                        // without multiple active result sets allows only one open reader at a
                        // time.
                        dataR.Close();
                        // A compteur that is 0 or NULL is treated as not found; the call reports
                        // it in errorT and writes nothing.
                        if (compteur != 0)
                        {
                            // Only nbreP and nbreR change. Both are sent as quoted number text,
                            // and the row is chosen by the key just read rather than by the id
                            // pair.
                            query = "UPDATE Besat SET Besat.[nbreP]='" + nbreP.ToString() + "', Besat.[nbreR]='" + nbreR.ToString() + "' WHERE ((Besat.compteur)=" + compteur.ToString() + ");";
                            SqlCommand commandU = new SqlCommand(query);
                            commandU.Connection = conn;
                            commandU.ExecuteNonQuery();
                            commandU.Dispose();
                        }
                        else
                        {
                            // errorT is set here without any exception, and the method still
                            // returns normally, so the caller must check errorT to notice.
                            errorT = "metBesatInfosCE: cannot find compteur!";
                        }

                    }
                    else
                    {
                        // No row yet for this pair, so the counters are created instead of
                        // updated.
                        dataR.Close();
                        // The new row gets its compteur from the identity column, so a later call
                        // with the same pair finds it and updates it.
                        query = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (";
                        query += "'" + idME.ToString() + "',";
                        query += "'" + idSEI.ToString() + "',";
                        query += "'" + nbreP.ToString() + "',";
                        query += "'" + nbreR.ToString() + "');";
                        SqlCommand commandU = new SqlCommand(query);
                        commandU.Connection = conn;
                        commandU.ExecuteNonQuery();
                        commandU.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            return;

        }
        /// <summary>
        /// Looks up the counters for one idMEI and idSEI pair and writes them into the ref nbreP
        /// and nbreR. It returns false when ok is not 1, when no row matches or when the query
        /// throws; in those cases both ref arguments keep the values the caller passed in. Only the
        /// first matching row is read.
        /// </summary>
        public bool chercheBesatInfosSQL(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return false;
            }
            // foundIt stays false if an exception happens before Read succeeds.
            bool foundIt = false;
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    string query = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    SqlCommand command = new SqlCommand(query);
                    command.Connection = conn;
                    SqlDataReader datar = command.ExecuteReader();
                    if (datar.Read())
                    {
                        // foundIt is true as soon as a row exists, even when neither count could
                        // be parsed.
                        foundIt = true;
                        // Reading by name makes the column order irrelevant here. A NULL becomes
                        // "" and fails int.Parse; the empty catch then keeps the caller's incoming
                        // value in the ref argument.
                        string sPrice = datar["nbreP"].ToString();
                        try
                        {
                            // For example, a stored 12 arrives as the text "12" and nbreP becomes
                            // 12. A failed parse of nbreP does not stop nbreR from being read.
                            nbreP = int.Parse(sPrice);
                        }
                        catch { }
                        sPrice = datar["nbreR"].ToString();
                        try
                        {
                            nbreR = int.Parse(sPrice);
                        }
                        catch { }
                    }
                    datar.Close();
                    datar.Dispose();

                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return foundIt;
        }

        /// <summary>
        /// Rows whose idSEI is 0 act as defaults for every screen: a screen-specific row for the
        /// same idMEI always wins, and a default row is added only when no row with that idMEI is
        /// already in the list.
        /// </summary>
        public List<besatResult> chercheBesatInfosFullSQL(int idSEI, List<int> ids, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return null;
            }
            // Rows from the screen's own query are added first and the defaults second, and the
            // duplicate check in the second pass depends on that order.
            List<besatResult> allBes = new List<besatResult>();
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();

                    // First pass: every row for this screen, keeping only those that pass the ids
                    // filter.
                    string query = "SELECT * FROM Besat WHERE ((Besat.idSEI)=" + idSEI.ToString() + ");";
                    SqlCommand command = new SqlCommand(query);
                    command.Connection = conn;
                    SqlDataReader datar = command.ExecuteReader();
                    while (datar.Read())
                    {
                        besatResult bresult = new besatResult();
                        // Values are read by column name and parsed as text. A NULL or non-numeric
                        // value leaves that field at the besatResult default instead of failing
                        // the row.
                        string sPrice = datar["nbreP"].ToString();
                        try
                        {
                            bresult.nbreP = int.Parse(sPrice);
                        }
                        catch { }
                        sPrice = datar["nbreR"].ToString();
                        try
                        {
                            bresult.nbreR = int.Parse(sPrice);
                        }
                        catch { }
                        sPrice = datar["idMEI"].ToString();
                        try
                        {
                            // If idMEI cannot be parsed, idME keeps its default, and that default
                            // is what gets compared against ids and later against the default
                            // rows.
                            bresult.idME = int.Parse(sPrice);
                        }
                        catch { }
                        bool useIt = false;
                        // A null or empty ids list means no filter. Otherwise only rows whose
                        // idMEI is in ids are kept. For example, ids {4, 9} keeps idMEI 4 and 9
                        // and drops 5.
                        if ((ids != null) && (ids.Count > 0))
                        {
                            // This is a linear search that stops at the first hit, so repeated
                            // values in ids change nothing.
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == bresult.idME)
                                {
                                    useIt = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            useIt = true;
                        }
                        if (useIt)
                        {
                            allBes.Add(bresult);
                        }
                    }
                    // Closing this reader frees the connection for the second query, because only
                    // one reader can be open on it at a time.
                    datar.Close();

                    // Second pass: the default rows with idSEI 0. When idSEI is itself 0, both
                    // passes read the same rows, and the check below keeps only the copy from the
                    // first pass, whose nbreR comes from its own column.
                    query = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";
                    SqlCommand command2 = new SqlCommand(query);
                    command2.Connection = conn;
                    SqlDataReader datar2 = command2.ExecuteReader();
                    while (datar2.Read())
                    {
                        besatResult bresult = new besatResult();
                        string sPrice = datar2["nbreP"].ToString();
                        try
                        {
                            bresult.nbreP = int.Parse(sPrice);
                            // A default row has a single count, so nbreR mirrors nbreP. If nbreP
                            // is NULL or not numeric, both keep the besatResult defaults.
                            bresult.nbreR = bresult.nbreP;
                        }
                        catch { }
                        sPrice = datar2["idMEI"].ToString();
                        try
                        {
                            bresult.idME = int.Parse(sPrice);
                        }
                        catch { }
                        bool useIt = false;
                        if ((ids != null) && (ids.Count > 0))
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == bresult.idME)
                                {
                                    useIt = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            useIt = true;
                        }
                        if (useIt)
                        {
                            if (allBes.Count > 0)
                            {
                                // For example, with idSEI 3 and rows (idMEI 4, idSEI 3), (4, 0)
                                // and (7, 0), idME 4 comes from the screen's own row and idME 7
                                // from the default. The check also covers defaults added earlier
                                // in this pass, so two default rows with the same idMEI produce
                                // only the first one.
                                for (int j = 0; j < allBes.Count; j++)
                                {
                                    if (allBes[j].idME == bresult.idME)
                                    {
                                        useIt = false;
                                        break;
                                    }
                                }
                            }
                            if (useIt)
                            {
                                allBes.Add(bresult);
                            }
                        }
                    }
                    datar2.Close();
                    datar2.Dispose();

                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // If an exception occurs, the list holds what was added before it and errorT holds the
            // message. Only the not-ready path returns null.
            return allBes;
        }
        /// <summary>
        /// Finds the computers whose Level equals scheduleLevel. It returns the counterID of the
        /// first one, writes that computer's PCName into name, and adds the number of matches to
        /// nbre.
        /// </summary>
        public int chercheDiffuseurForCurrentScheduleLevelSQL(int scheduleLevel, ref string name, ref int nbre,
            ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            if (ok != 1)
            {
                return 0;
            }
            int counterID = 0;
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();
                    // The level is compared against quoted number text.
                    string query = "SELECT * FROM Computers WHERE ((Computers.Level)='" + scheduleLevel.ToString() + "');";
                    SqlCommand command = new SqlCommand(query);
                    command.Connection = conn;
                    SqlDataReader datar = command.ExecuteReader();
                    // counterID and name come from the first row only. Without ORDER BY, which
                    // computer is first when several share the level is up to the server.
                    bool first = true;
                    while (datar.Read())
                    {
                        if (first)
                        {
                            first = false;
                            try
                            {
                                // The row is read by column name, so the physical column order of
                                // Computers does not matter to this method.
                                counterID = myIntParse(datar["counterID"].ToString());
                            }
                            catch (Exception ex)
                            {
                                // A parse failure is only recorded; name is still read and the
                                // loop continues.
                                errorT = "chercheDiffuseurForCurrentScheduleLevelCE: error in Parse " + ex.Message;
                            }
                            // name is written only when at least one row matches. With no match,
                            // the caller's value is left as it was.
                            name = datar["PCName"].ToString();
                        }
                        // nbre is added to the caller's value, not reset, and ends up counting
                        // every computer at the level.
                        nbre++;
                    }
                    datar.Close();
                    datar.Dispose();
                }
            }
            catch (Exception ex)
            {
                // This message carries a prefix, while the parse failure inside the loop writes
                // its own, so the text in errorT shows which step failed.
                errorT = "chercheDiffuseurForCurrentScheduleLevelCE " + ex.Message;
            }
            finally
            {
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
            }
            // 0 when ok is not 1, no computer has this level, or the parse failed.
            return counterID;
        }
        /// <summary>
        /// Loads the mainOptions row for company_ID into a new TVTOptionsEVW and, on success, opens
        /// the ok gate for the other methods. This method does not check ok itself, which is why it
        /// can be called first. With no matching row, the returned object keeps its constructor
        /// values.
        /// </summary>
        public TVTOptionsEVW chargeOptionsSQL(int company_ID, ref string errorT)
        {
            TVTOptionsEVW oneOption = new TVTOptionsEVW();
            // errorT is cleared first, so a non-null value afterwards always comes from this call.
            errorT = null;
            string myConnStringSQL = myConnectionString;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();
                    // If several rows share this company_ID, only the first one read is used.
                    SqlCommand command = new SqlCommand("SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");");
                    command.Connection = conn;
                    // CloseConnection makes dataReader.Close also close conn, so the finally block
                    // finds it closed and only disposes it.
                    SqlDataReader dataReader = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    int ifc = dataReader.FieldCount;
                    if (dataReader.Read())
                    {
                        // A NULL column arrives as DBNull, which is not null and whose ToString is
                        // empty, so a NULL directory becomes an empty string. A missing column
                        // throws instead, errorT gets the message and ok is left unchanged.
                        if (dataReader["tvtoolsLocalDir"] != null)
                        {
                            oneOption.tvtoolsLocalDir = dataReader["tvtoolsLocalDir"].ToString();
                        }
                        else
                        {
                            oneOption.tvtoolsLocalDir = null;
                        }

                        int i;
                        // Columns are addressed by 1-based suffixes. With optionsNumber 3 this
                        // reads bufSX1..bufSX3 and bufVX1..bufVX3 into array slots 0..2.
                        for (i = 0; i < oneOption.optionsNumber; i++)
                        {
                            string fieldName = "bufSX" + (i + 1).ToString();
                            if (dataReader[fieldName] != null)
                            {
                                // bufSX and bufVX must each have at least optionsNumber slots,
                                // because slots 0 to optionsNumber minus one are written here.
                                oneOption.bufSX[i] = dataReader[fieldName].ToString();
                            }
                            else
                            {
                                oneOption.bufSX[i] = null;
                            }
                            fieldName = "bufVX" + (i + 1).ToString();
                            if (dataReader[fieldName] != null)
                            {
                                // A NULL bufVX column arrives as DBNull rather than null, so the
                                // else branch does not run for it, and myIntParse receives an
                                // empty string instead.
                                string bufT = dataReader[fieldName].ToString();
                                oneOption.bufVX[i] = myIntParse(bufT);
                            }
                            else
                            {
                                oneOption.bufVX[i] = 0;
                            }

                        }

                        // This is the only place ok becomes 1. Every other method that checks ok
                        // does nothing until an options row for company_ID has been loaded. If no
                        // row matches, ok keeps its previous value.
                        ok = 1;
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return oneOption;
        }
        /// <summary>
        /// Writes the options object back to the mainOptions row for company_ID with a single
        /// UPDATE. Unlike the data methods, it does not check ok, so it can run before
        /// chargeOptionsSQL. If no row has this company_ID, nothing changes and errorT stays null.
        /// </summary>
        public void sauveOptionsSQL(TVTOptionsEVW tvto, int company_ID, ref string errorT)
        {
            string myConnStringSQL = myConnectionString;
            // Resetting errorT first means null afterwards signals that the UPDATE ran without an
            // exception.
            errorT = null;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnStringSQL);
                if (conn != null)
                {
                    conn.Open();
                    // The WHERE clause is appended only on the last loop pass, so optionsNumber
                    // must be at least 1. With 2 the text ends in "bufSX2]=@bufSX2,
                    // mainOptions.[bufVX2]='n' WHERE ...".
                    string query = "UPDATE mainOptions SET ";
                    // tvtoolsLocalDir goes through a parameter with a declared size of 50
                    // characters.
                    query += "tvtoolsLocalDir=@tvtoolsLocalDir,";
                    int i;
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string paramname = "@bufSX" + (i + 1).ToString();

                        query += " mainOptions.[bufSX" + (i + 1).ToString() + "]=" + paramname + ",";
                        // The bufVX values are ints written as quoted number text, and the server
                        // converts them to the column type.
                        query += " mainOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString();
                        if (i != (tvto.optionsNumber - 1))
                        {
                            query += "',";
                        }
                        else
                        {
                            query += "' WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        }
                    }
                    SqlCommand command = new SqlCommand(query);
                    command.Parameters.Add("@tvtoolsLocalDir", System.Data.SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;
                    // A second loop adds the parameters under the same 1-based names, so each
                    // @bufSXn placeholder in the text has a value bound to it.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string paramname = "@bufSX" + (i + 1).ToString();
                        // A null entry is stored as an empty string, so a later load returns ""
                        // rather than null.
                        if (tvto.bufSX[i] == null)
                        {
                            command.Parameters.Add(paramname, System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // Each bufSX parameter is declared with a size of 255 characters, no
                            // matter how long the value is.
                            command.Parameters.Add(paramname, System.Data.SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }
                    }
                    command.Connection = conn;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks the open connection's schema collection for tables named tblName and returns true
        /// when at least one row comes back. Exceptions, such as those from a closed connection,
        /// are not caught and reach the caller.
        /// </summary>
        public bool DoesTableExistSQL(ref SqlConnection myConnection, string tblName)
        {
            bool ret = false;
            // The restrictions are catalog, schema and table name. Null means any, so a table with
            // this name in any schema counts as existing.
            string[] restrictions = { null, null, tblName };
            // GetSchema needs the connection already open, which the caller must ensure.
            DataTable dt = myConnection.GetSchema(System.Data.SqlClient.SqlClientMetaDataCollectionNames.Tables, restrictions);
            if (dt.Rows.Count == 0)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            dt.Dispose();
            return ret;
        }
        /// <summary>
        /// Checks for a column by reading the result schema of a one-row query on tblName, which is
        /// placed into the SQL text as written. Exceptions from Fill reach the caller.
        /// </summary>
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, string tblName, string fldName)
        {
            bool ret = false;
            DataTable dt = new DataTable();
            // TOP 1 is enough because Fill builds the column list from the result schema, even
            // when the table has no rows.
            SqlDataAdapter sqlCom = new SqlDataAdapter("Select TOP 1 * from " + tblName, myConnection);
            // Fill leaves the connection in the state it found it, so an open connection from the
            // caller stays open afterwards.
            sqlCom.Fill(dt);
            // -1 means no column with this name is in the result.
            if (dt.Columns.IndexOf(fldName) == -1)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            dt.Dispose();
            return ret;
        }

        /// <summary>
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            // A table that already exists is left alone, so calling this again does nothing. A new
            // table has only its key column, and createFieldSQL appends every other column after
            // it.
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                // IDENTITY(1,1) numbers rows from 1, so tables created here never hold a key of 0,
                // which the Besat lookup relies on to mean not found.
                SqlCommand com = new SqlCommand("CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);", myConnection);
                com.ExecuteNonQuery();
                com.Dispose();
            }
        }
        /// <summary>
        /// Adds one column when the table lacks it. Unlike createTableSQL, it catches failures,
        /// logs them and puts them in errorT. errorT is not cleared first, so when the column
        /// already exists or is added, it keeps the caller's value.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType, ref string errorT)
        {
            try
            {
                // DoesFieldExistSQL throws if the table is missing; that lands in the catch and in
                // errorT.
                if (!DoesFieldExistSQL(ref myConnection, tableName, fieldName))
                {
                    // fieldType is inserted as raw SQL type text, such as NVARCHAR(255). Existing
                    // rows get NULL in the new column, which the readers above skip.
                    SqlCommand com = new SqlCommand("ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";", myConnection);
                    com.ExecuteNonQuery();
                    com.Dispose();
                }
            }
            catch (Exception ex)
            {
                errorT = ex.Message;
                // errorT is set first, so the log line carries the same message the caller
                // receives.
                AjouteDebug("createFieldSQL error:" + errorT);
            }
        }
    }
}
