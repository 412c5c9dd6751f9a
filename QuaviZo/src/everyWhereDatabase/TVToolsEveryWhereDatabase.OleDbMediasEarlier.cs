/*
 * Data access for customers, MediasI entries, Besat counters, BesatLogs entries and Computers
 * rows, plus decoding of a comma-separated key string. Each public database method first checks
 * typeDB: 1 sends the call to its ...CE counterpart and 2 to its ...SQL counterpart. Only other
 * values run the OleDb code here, and only when the ok field equals 1. The OleDb code opens its
 * own OleDbConnection from myConnectionString and builds SQL by concatenation, with ? placeholders
 * for free-text fields. It maps result columns by ordinal or by name, puts any exception message
 * into errorT, and closes the connection in finally. extraitMatru and calculeHash do not touch the
 * database: extraitMatru checks a decoded string's trailing checksum with calculeHash before
 * splitting the rest into seven fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;

using System.Threading.Tasks;

using QuaviZo.sources;
using System.Net.Http;
using System.Web.UI;
using System.Globalization;
using System.Web;
using Microsoft.Exchange.WebServices.Data;

using DDay.iCal;
using ImageProcessor;
using Chilkat;
using ICSharpCode.SharpZipLib.Core;
using global::System.Data.SqlServerCe;
using Task = System.Threading.Tasks.Task;
using System.Security.Policy;
using Type = System.Type;
using ff = Google.Apis.Calendar.v3.Data.Event;




namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        // *********************** CUSTOMERS
        public List<TVToolsResponseCustomerEVW> getCustomerList(int status, ref string errorT) // status 0 - tous 1 - unprocessed a
        {
            // Backend routing must happen before anything else, so the CE and SQL paths ignore the
            // ok check and the OleDb code below.
            if (typeDB == 1) return getCustomerListCE(status, ref errorT);
            if (typeDB == 2) return getCustomerListSQL(status, ref errorT);


            List<TVToolsResponseCustomerEVW> l = new List<TVToolsResponseCustomerEVW>();

            OleDbConnection conn = null;

            // When ok is not 1 the caller gets an empty list, not null, so it can iterate the
            // result without a null check.
            if (ok != 1) return l;

            try
            {
                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "";
                    // Status 0 means no filter and sorts by LastName. Any other value filters on
                    // Customers.Status and sorts by FirstName, so the order differs between the
                    // two cases.
                    if (status == 0) sql = "SELECT * FROM Customers ORDER BY Customers.LastName;";
                    else sql = "SELECT * FROM Customers WHERE (Customers.Status=" + status.ToString() + ") ORDER BY Customers.FirstName;";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;

                    // CloseConnection makes reader.Close also close conn, so the finally block
                    // usually finds the connection already closed and only disposes it.
                    OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    while (reader.Read())
                    {
                        TVToolsResponseCustomerEVW row = new TVToolsResponseCustomerEVW();


                        // SELECT * is read by column position, so ordinals 0 to 23 must match the
                        // table's column order. A NULL column leaves the matching property at the
                        // default of a new TVToolsResponseCustomerEVW.
                        if (!reader.IsDBNull(0)) row.counter = reader.GetInt32(0);

                        if (!reader.IsDBNull(1)) row.Title = reader.GetInt32(1);

                        if (!reader.IsDBNull(2)) row.FirstName = reader.GetString(2);
                        if (!reader.IsDBNull(3)) row.LastName = reader.GetString(3);

                        if (!reader.IsDBNull(4)) row.Address1 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) row.Address2 = reader.GetString(5);

                        if (!reader.IsDBNull(6)) row.Town = reader.GetString(6);
                        if (!reader.IsDBNull(7)) row.Zip = reader.GetString(7);
                        if (!reader.IsDBNull(8)) row.State = reader.GetString(8);

                        if (!reader.IsDBNull(9)) row.Country = reader.GetInt32(9);
                        if (!reader.IsDBNull(10)) row.Language = reader.GetInt32(10);
                        if (!reader.IsDBNull(11)) row.Location = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) row.Tariff = reader.GetInt32(12);
                        if (!reader.IsDBNull(13)) row.Status = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) row.PIN = reader.GetString(14);
                        if (!reader.IsDBNull(15)) row.RightStart = reader.GetDateTime(15);
                        if (!reader.IsDBNull(16)) row.RightEnd = reader.GetDateTime(16);
                        if (!reader.IsDBNull(17)) row.LocationName = reader.GetString(17);
                        if (!reader.IsDBNull(18)) row.TariffName = reader.GetString(18);
                        if (!reader.IsDBNull(19)) row.customerGroup = reader.GetInt32(19);
                        if (!reader.IsDBNull(20)) row.customerGroupName = reader.GetString(20);
                        if (!reader.IsDBNull(21)) row.company = reader.GetInt32(21);
                        if (!reader.IsDBNull(22)) row.companyName = reader.GetString(22);
                        if (!reader.IsDBNull(23)) row.kodiLanguage = reader.GetInt32(23);

                        // Rows added before an exception stay in the list, so on failure the
                        // caller can get a partial list together with a non-empty errorT.
                        l.Add(row);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {

                // errorT is overwritten here, unlike chercheBesatLogs and metBesatLogs, which
                // append to it.
                errorT = ex.Message;
            }
            finally
            {

                // The null and state checks let this cleanup run whether the failure came from the
                // constructor, from Open or from the query.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return l;
        }




        // ************************************ MediasI
        public bool saveMediasI(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            // Updates the MediasI row whose compteur matches. It returns true only if the OleDb
            // path reaches the end without an exception.
            if (typeDB == 1) return saveMediasICE(computer, ref errorT);
            if (typeDB == 2) return saveMediasISQL(computer, ref errorT);

            bool rep = false;

            if (ok != 1) return rep;

            OleDbConnection conn = null;


            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();



                    // idTVT and maxCount are written into the SQL text. The six text fields go
                    // through ? placeholders that the parameters added below fill.
                    string sql = "UPDATE MediasI SET [idTVT]=" + computer.idTVT.ToString()+ ",[Title]=?,[filename]=?";
                    // startD and endD are only SET when non-null, so a null date leaves the stored
                    // value unchanged instead of clearing it. The # delimiters form an Access date
                    // literal with seconds.
                    if (computer.startD != null)
                    {
                        DateTime d = (DateTime)computer.startD;
                        string dt = d.ToString("yyyy-MM-dd HH:mm:ss");
                        sql += ",[startD]=#" + dt + "#";
                    }

                    if (computer.endD != null)
                    {
                        DateTime d = (DateTime)computer.endD;
                        string dt = d.ToString("yyyy-MM-dd HH:mm:ss");
                        sql += ",[endD]=#" + dt + "#";
                    }

                    sql += ",[maxCount]='" + computer.maxCount.ToString() + "',[param1]=?,[param2]=?,[param3]=?,[param4]=?";

                    // The WHERE clause uses compteur only, so this updates at most the rows with
                    // that key. The affected-row count is never read.
                    sql += " WHERE (([compteur])=" + computer.compteur.ToString() + ");";

                    OleDbCommand cmd = new OleDbCommand(sql);
                    // OleDb binds ? placeholders by position, not by the @ names. The Add calls
                    // must therefore stay in the order Title, filename, param1, param2, param3,
                    // param4, matching the SQL text.
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        // The parameter size is twice the length plus one: a five-character Title
                        // gives (5+1)*2 = 12. A null or empty value is sent as "" with size 255.
                        int len = computer.Title.Length;
                        len += 1;
                        cmd.Parameters.Add("@Title", OleDbType.Char, len * 2).Value = computer.Title;
                    }

                  if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len += 1;
                        cmd.Parameters.Add("@filename", OleDbType.Char, len * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len += 1;
                        cmd.Parameters.Add("@param1", OleDbType.Char, len * 2).Value = computer.param1;
                    }

                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len += 1;
                        cmd.Parameters.Add("@param2", OleDbType.Char, len * 2).Value = computer.param2;
                    }

                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len += 1;
                        cmd.Parameters.Add("@param3", OleDbType.Char, len * 2).Value = computer.param3;
                    }

                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len += 1;
                        cmd.Parameters.Add("@param4", OleDbType.Char, len * 2).Value = computer.param4;
                    }

                    cmd.Connection = conn;

                     cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    // rep becomes true once ExecuteNonQuery returns, even if no row had that
                    // compteur.
                    rep = true;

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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return rep;
           
        }


        public int insertMediasI(TVToolsResponseMediasIEVW computer, ref string errorT)
        {
            // Inserts a MediasI row and returns the new identity value, or 0 when ok is not 1 or
            // any step throws.
            if (typeDB == 1) return insertMediasICE(computer, ref errorT);
            if (typeDB == 2) return insertMediasISQL(computer, ref errorT);

            int rep = 0;

            if (ok != 1) return 0;

            OleDbConnection conn = null;


            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "INSERT INTO MediasI([idTVT],[Title],[filename],[maxCount],[param1],[param2],[param3],[param4]";
                    // Each optional date column added here gets its value added in the same order
                    // after the last ?, so the column list and VALUES list line up. With both
                    // dates null only eight columns are written.
                    if (computer.startD != null) sql += ",[startD]";
                    if (computer.endD != null) sql += ",[endD]";
                    sql += ") VALUES (";
                    sql += "'" + computer.idTVT.ToString() + "',";
                    sql += "?,";
                    sql += "?,";
                    sql += "'" + computer.maxCount.ToString() + "',";
                    sql += "?,";
                    sql += "?,";
                    sql += "?,";
                    sql += "?";
                    if (computer.startD != null)
                    {
                        DateTime d = (DateTime)computer.startD;
                        // This format has no seconds, unlike saveMediasI, so 14:05:37 is stored as
                        // 14:05.
                        string dt = d.ToString("yyyy-MM-dd HH:mm");
                        sql += ",#" + dt + "#";
                    }

                    if (computer.endD != null)
                    {
                        DateTime d = (DateTime)computer.endD;
                        string dt = d.ToString("yyyy-MM-dd HH:mm");
                        sql += ",#" + dt + "#";
                    }
                    sql += ");";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    if (computer.Title == null || computer.Title == "")
                    {
                        cmd.Parameters.Add("@Title", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.Title.Length;
                        len += 1;
                        cmd.Parameters.Add("@Title", OleDbType.Char, len * 2).Value = computer.Title;
                    }

                    if (computer.filename == null || computer.filename == "")
                    {
                        cmd.Parameters.Add("@filename", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.filename.Length;
                        len += 1;
                        cmd.Parameters.Add("@filename", OleDbType.Char, len * 2).Value = computer.filename;
                    }
                    if (computer.param1 == null || computer.param1 == "")
                    {
                        cmd.Parameters.Add("@param1", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param1.Length;
                        len += 1;
                        cmd.Parameters.Add("@param1", OleDbType.Char, len * 2).Value = computer.param1;
                    }

                    if (computer.param2 == null || computer.param2 == "")
                    {
                        cmd.Parameters.Add("@param2", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param2.Length;
                        len += 1;
                        cmd.Parameters.Add("@param2", OleDbType.Char, len * 2).Value = computer.param2;
                    }

                    if (computer.param3 == null || computer.param3 == "")
                    {
                        cmd.Parameters.Add("@param3", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param3.Length;
                        len += 1;
                        cmd.Parameters.Add("@param3", OleDbType.Char, len * 2).Value = computer.param3;
                    }

                    if (computer.param4 == null || computer.param4 == "")
                    {
                        cmd.Parameters.Add("@param4", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        int len = computer.param4.Length;
                        len += 1;
                        cmd.Parameters.Add("@param4", OleDbType.Char, len * 2).Value = computer.param4;
                    }

                    cmd.Connection = conn;

                    // The placeholders must already be bound in the same Title, filename, param1
                    // to param4 order as in saveMediasI, because the ? positions in VALUES follow
                    // that order.
                    cmd.ExecuteNonQuery();

                    // @@Identity is run on the same open connection right after the insert, which
                    // is what ties it to the row just added.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;

                    // The (int) cast requires the scalar to come back as a boxed Int32. If this
                    // throws after a successful insert, the row exists but the method returns 0.
                    rep = (int)cmd.ExecuteScalar();
                    cmd.Dispose();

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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return rep;


        }


        public List<TVToolsResponseMediasIEVW> getMediasIList(int status, ref string errorT)
        {
            // The status argument is passed on to the CE and SQL versions. The OleDb query below
            // returns every MediasI row ordered by Title.
            if (typeDB == 1) return getMediasIListCE(status, ref errorT);
            if (typeDB == 2) return getMediasIListSQL(status, ref errorT);

            List<TVToolsResponseMediasIEVW> cml = new List<TVToolsResponseMediasIEVW>();

            OleDbConnection conn = null;

            if (ok != 1) return cml;

            try
            {
                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "";
                    sql = "SELECT * FROM MediasI ORDER BY MediasI.Title;";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;

                    OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    while (reader.Read())
                    {
                        TVToolsResponseMediasIEVW mit = new TVToolsResponseMediasIEVW();


                        // Columns are read by position 0 to 10. A NULL column leaves the matching
                        // field at the default of a new TVToolsResponseMediasIEVW.
                        if (!reader.IsDBNull(0)) mit.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) mit.idTVT = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) mit.Title = reader.GetString(2);
                        if (!reader.IsDBNull(3)) mit.filename = reader.GetString(3);
                        if (!reader.IsDBNull(4)) mit.startD = reader.GetDateTime(4);
                        if (!reader.IsDBNull(5)) mit.endD = reader.GetDateTime(5);
                        if (!reader.IsDBNull(6)) mit.maxCount = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) mit.param1 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) mit.param2 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) mit.param3 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) mit.param4 = reader.GetString(10);

                        cml.Add(mit);
                    }
                    reader.Close();
                    reader.Dispose();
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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return cml;
        }

        public List<TVToolsResponseSubMediasIEVW> chercheBesatLogs(int idME, int idSEI, ref string errorT)
        {
            // Returns BesatLogs rows filtered by idMEI and idSEI. The argument order matches the
            // CE and SQL counterparts.
            if (typeDB == 1) return chercheBesatLogsCE( idME, idSEI, ref errorT);
            if (typeDB == 2) return chercheBesatLogsSQL(idME, idSEI, ref errorT);

            // This path returns null instead of an empty list, so callers must check for null as
            // well as for zero rows.
            if (ok != 1) return null;
            List<TVToolsResponseSubMediasIEVW> l = new List<TVToolsResponseSubMediasIEVW>();
            OleDbConnection conn = null;

            try
            {
                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();
                    string sql = "";
                    // With both ids 0 every row is returned. With only idSEI 0 the filter is on
                    // idMEI alone. Otherwise both must match, so idME 0 with idSEI 4 returns only
                    // rows where idMEI is 0 and idSEI is 4.
                    if (idME == 0 && idSEI == 0) 
                        {
                            sql = "SELECT * FROM BesatLogs;";
                        }
                    else
                        {
                            if (idSEI == 0)
                                {
                                    sql = "SELECT * FROM BesatLogs WHERE ((BesatLogs.idMEI)=" + idME.ToString() + ");";
                                }
                            else
                                {
                                    sql = "SELECT * FROM BesatLogs WHERE (((BesatLogs.idMEI)=" + idME.ToString() + ") AND ((BesatLogs.idSEI)=" + idSEI.ToString() + "));";
                                }
                        }  
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;


                    OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    while (reader.Read())
                    {
                        TVToolsResponseSubMediasIEVW smi = new TVToolsResponseSubMediasIEVW();

                        // Column 1 goes into idMediasI and column 2 into idComputer. The query
                        // never reads the mode column that metBesatLogs writes.
                        if (!reader.IsDBNull(0)) smi.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) smi.idMediasI = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) smi.idComputer = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) smi.startD = reader.GetDateTime(3);

                        if (!reader.IsDBNull(4)) smi.maxCount = reader.GetInt32(4);

                        l.Add(smi);

                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {

                // Appending keeps any message the caller already had in errorT, so repeated
                // failures pile up in one string.
                errorT = errorT + ex.Message;
            }
            finally
            {

                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }

            return l;


        }



        public void metBesatLogs(int idME, int idSEI, DateTime dt, int mode, ref string errorT)
        {
            // The method returns nothing, so the only sign of failure is text added to errorT.
            if (typeDB == 1) { metBesatLogsCE( idME, idSEI, dt, mode, ref errorT); return; }
            if (typeDB == 2) { metBesatLogsSQL(idME, idSEI, dt, mode, ref errorT); return; }

            OleDbConnection conn = null;

            if (ok != 1) return;

            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    // The integer values are written as quoted literals like '12' and rely on the
                    // database converting them to the column type.
                    string sql = "INSERT INTO BesatLogs([idMEI],[idSEI],[dateDiff],[mode]) VALUES (";
                    sql += "'" + idME.ToString() + "',";
                    sql += "'" + idSEI.ToString() + "',";
                    // The timestamp is cut to minutes before it goes into the # date literal.
                    string s = dt.ToString("yyyy-MM-dd HH:mm");
                    sql += "#" + s + "#,";
                    sql += "'" + mode.ToString() + "');";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                }
            }
            catch (Exception ex)
            {

                errorT = errorT + ex.Message;

            }
            finally
            {

                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }
        public void metBesatInfos(int mode, int idME, int nbreP, int idSEI, int nbreR, ref string errorT)
        {
            // Creates or updates the Besat row for an idMEI and idSEI pair, storing nbreP and
            // nbreR.
            if (typeDB == 1) { metBesatInfosCE(mode, idME, nbreP, idSEI, nbreR, ref errorT); return; }
            if (typeDB == 2) { metBesatInfosSQL( mode, idME, nbreP,  idSEI,  nbreR, ref errorT); return; }

            OleDbConnection conn = null;

            if (ok != 1) return;

            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "";
                    //cherche
                    sql = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;


                    // This reader is opened without CloseConnection because the same connection
                    // runs the UPDATE or INSERT afterwards. It is closed in both branches before
                    // the next command runs.
                    OleDbDataReader r = cmd.ExecuteReader();
                    if (r.Read())
                    {
                        int test = 0;
                        // The first column is used as the row's compteur key. If it is NULL or 0,
                        // nothing is written and errorT gets the message below.
                        if (!r.IsDBNull(0)) test = r.GetInt32(0);
                        r.Close();
                        // If several rows match the pair, only the first one read is updated,
                        // because the UPDATE targets that row's compteur.
                        if (test != 0)
                        {
                            //existing
                            sql = "UPDATE Besat SET Besat.[nbreP]='" + nbreP.ToString() + "', Besat.[nbreR]='" + nbreR.ToString() + "' WHERE ((Besat.compteur)=" + test.ToString() + ");";
                            cmd = new OleDbCommand(sql);
                            cmd.Connection = conn;

                            cmd.ExecuteNonQuery();
                            cmd.Dispose();

                        }
                        else
                        {
                            errorT = "metBesatInfos: cannot find compteur!";
                        }
                    }
                    else
                    {
                        // No matching row exists, so a new one is inserted with the four values as
                        // quoted literals.
                        r.Close();
                        //create
                        sql = "INSERT INTO Besat([idMEI],[idSEI],[nbreP],[nbreR]) VALUES (";
                        sql += "'" + idME.ToString() + "',";
                        sql += "'" + idSEI.ToString() + "',";
                        sql += "'" + nbreP.ToString() + "',";
                        sql += "'" + nbreR.ToString() + "');";
                        cmd = new OleDbCommand(sql);
                        cmd.Connection = conn;

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
        }

        public bool chercheBesatInfos(int mode, int idME, ref int nbreP, int idSEI, ref int nbreR, ref string errorT)
        {
            // Reads nbreP and nbreR for one idMEI and idSEI pair into the ref arguments.
            if (typeDB == 1) return chercheBesatInfosCE(mode, idME, ref nbreP, idSEI, ref nbreR, ref errorT);
            if (typeDB == 2) return chercheBesatInfosSQL( mode, idME, ref nbreP, idSEI, ref nbreR, ref errorT);

            if (ok != 1) return false;
            
            OleDbConnection conn = null;

            bool probleme = false;


            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "";
                    //cherche
                    sql = "SELECT * FROM Besat WHERE (((Besat.idMEI)=" + idME.ToString() + ") AND ((Besat.idSEI)=" + idSEI.ToString() + "));";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;


                    OleDbDataReader r = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    if (r.Read())
                    {
                        // The return value is true once a matching row is read, whatever happens
                        // when its values are parsed.
                        probleme = true;
                        string temp = r["nbreP"].ToString();
                        try
                        {
                            // A failed parse, for example a NULL column whose ToString gives "",
                            // is swallowed, and the caller's incoming nbreP stays as it was. The
                            // same holds for nbreR.
                            nbreP = Int32.Parse(temp);
                        }
                        catch { }
                        temp = r["nbreR"].ToString();
                        try
                        {
                            nbreR = Int32.Parse(temp);
                        }
                        catch { }
                    }
                    // Only the first matching row is used. With no match the ref values are
                    // untouched and the method returns false.
                    r.Close();
                    r.Dispose();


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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
            return probleme;
        }

        public List<besatResult> chercheBesatInfosFull(int idSEI, List<int> ids, ref string errorT)
        {
            // Builds one besatResult per idMEI for the given idSEI. Rows with idSEI 0 act as
            // defaults for any idMEI that has no row of its own.
            if (typeDB == 1) return chercheBesatInfosFullCE(idSEI, ids, ref errorT);
            if (typeDB == 2) return chercheBesatInfosFullSQL(idSEI, ids, ref errorT);

            // Like chercheBesatLogs, this path returns null rather than an empty list when ok is
            // not 1.
            if (ok != 1) return null;
            List<besatResult> l = new List<besatResult>();

            OleDbConnection conn = null;


            try
            {

                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "";
                    sql = "SELECT * FROM Besat WHERE ((Besat.idSEI)=" + idSEI.ToString() + ");";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;


                    // The first reader keeps the connection open because the second query below
                    // reuses it. Only the second reader uses CloseConnection.
                    OleDbDataReader r = cmd.ExecuteReader();
                    while(r.Read())
                    {
                        besatResult br = new besatResult();
                        // Values are read by column name and parsed one by one. A value that fails
                        // to parse keeps the default of a new besatResult while the others are
                        // still filled.
                        string temp = r["nbreP"].ToString();
                        try
                        {
                            br.nbreP = Int32.Parse(temp);
                        }
                        catch { }
                        temp = r["nbreR"].ToString();
                        try
                        {
                            br.nbreR = Int32.Parse(temp);
                        }
                        catch { }

                        temp = r["idMEI"].ToString();
                        try
                        {
                            br.idME = Int32.Parse(temp);
                        }
                        catch { }
                        // This local ok hides the class field of the same name inside the loop. A
                        // null or empty ids list accepts every idMEI, otherwise only listed ones.
                        bool ok = false;
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == br.idME)
                                {
                                    ok = true;
                                    break;
                                }
                            }
                        }
                        else ok = true;

                        if (ok) l.Add(br);
                    }
                    r.Close();

                    // The second pass reads the default rows stored under idSEI 0 and applies the
                    // same ids filter.
                    sql = "SELECT * FROM Besat WHERE ((Besat.idSEI)=0);";
                     cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;


                    r = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    while (r.Read())
                    {
                        besatResult br = new besatResult();
                        string temp = r["nbreP"].ToString();
                        try
                        {
                            br.nbreP = Int32.Parse(temp);
                            // A default row has no separate nbreR, so nbreR copies nbreP. A
                            // default nbreP of 4 gives nbreP 4 and nbreR 4.
                            br.nbreR = br.nbreP;
                        }
                        catch { }

                        temp = r["idMEI"].ToString();
                        try
                        {
                            br.idME = Int32.Parse(temp);
                        }
                        catch { }

                        bool ok = false;
                        if (ids != null && ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                if (ids[i] == br.idME)
                                {
                                    ok = true;
                                    break;
                                }
                            }
                        }
                        else ok = true;

                        if (ok)
                        {
                            // A default is only added when no entry with the same idME is already
                            // in the list. Example with idSEI 5: rows (7,5,P3,R1), (7,0,P10) and
                            // (8,0,P4) give {7,3,1} and {8,4,4}. When idSEI is 0 both queries read
                            // the same rows, so this pass adds nothing for an idMEI the first pass
                            // already added.
                            if(l.Count > 0) 
                            {
                                for (int i = 0; i < l.Count; i++)
                                {
                                    if (l[i].idME == br.idME)
                                    {
                                        ok = false;
                                        break;
                                    }
                                }
                            }
                            if (ok) l.Add(br);
                           
                        }
                    }




                    r.Close();
                    r.Dispose();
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
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                }
            }
            return l;
        }



        public int chercheDiffuseurForCurrentScheduleLevel(int scheduleLevel, ref string name, ref int nbre, ref string errorT)
        {
            // Looks up Computers rows at the given Level. It returns the first row's counterID,
            // sets name to its PCName and adds the number of matching rows to nbre.
            if (typeDB == 1) return chercheDiffuseurForCurrentScheduleLevelCE(scheduleLevel, ref name, ref nbre, ref errorT);
            if (typeDB == 2) return chercheDiffuseurForCurrentScheduleLevelSQL(scheduleLevel, ref name, ref nbre, ref errorT);

            if (ok != 1) return 0;

            int rep = 0;
            OleDbConnection conn = null;
            try
            {
                conn = new OleDbConnection(this.myConnectionString);

                if (conn != null)
                {
                    conn.Open();

                    string sql = "SELECT * FROM Computers WHERE ((Computers.Level)=" + scheduleLevel.ToString() + ");";
                    OleDbCommand cmd = new OleDbCommand(sql);
                    cmd.Connection = conn;
                    // No CloseConnection here, so the connection is only closed by the finally
                    // block.
                    OleDbDataReader reader = cmd.ExecuteReader();
                    bool first = true;

                    while (reader.Read())
                    {
                        if (first)
                        {
                            first = false;

                            try
                            {
                                // A parse error is recorded in errorT but does not stop the loop,
                                // so name and nbre are still set.
                                rep = myIntParse(reader["counterID"].ToString());
                            }
                            catch (Exception ex)
                            {
                                errorT = "chercheDiffuseurForCurrentScheduleLevel: error in Parse " + ex.Message;
                            }
                            name = reader["PCName"].ToString();
                        }
                        // nbre is incremented from whatever the caller passed in, not reset, so it
                        // reaches 3 for three matching rows only if the caller starts it at 0.
                        nbre = nbre + 1;

                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {

                errorT = "chercheDiffuseurForCurrentScheduleLevel " + ex.Message;

            }
            finally
            {

                if (conn != null)
                    if (conn.State == ConnectionState.Open) conn.Close();
            }

            // Returns 0 when no row matches, and name is then left as the caller passed it.
            return rep;



        }


        public bool extraitMatru(string key, ref string name, ref string var1, ref string var2, ref string var3, ref string sv1, ref string sv2, ref string sv3, ref string errorT)
        {
            // Every output is reset to "" first, so on any failure the fields hold "" unless set
            // before the failure, and name may hold one of the status texts assigned below.
            bool rep = false;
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
                    // The key is passed to CryptorEngine.Decrypt with true, and the result must be
                    // non-null and non-empty to go on.
                    string s1 = CryptorEngine.Decrypt(key, true);
                    // test de checksum
                    if (s1 != null && s1.Length > 0)
                    {
                        // membres de codification: 0 - la chaine, 1 checksum

                        int i1 = s1.LastIndexOf(',');
                        if (i1 != -1)
                        {
                            // The text after the last comma is the checksum, parsed with
                            // UInt16.Parse. A non-numeric value or one above 65535 throws and is
                            // caught by the outer catch, which sets errorT.
                            string s3 = s1.Substring(i1 + 1);
                            UInt32 cc = UInt16.Parse(s3);
                            s1 = s1.Substring(0, i1);
                            // The checksum covers only the text before the last comma. For
                            // "a,b,c,d,e,f,g,964" calculeHash("a,b,c,d,e,f,g") is 700 for the
                            // letters plus 6 × 44 for the commas, which is 964, so the check
                            // passes.
                            UInt32 cc1 = calculeHash(s1);

                            if (cc1 == cc)
                            {
                                try
                                {
                                    // Each step takes the text before the next comma and moves
                                    // past it. An empty field such as ",," leaves its output as ""
                                    // because of the i1 != 0 check.
                                    i1 = s1.IndexOf(',');
                                    if (i1 != -1)
                                    {
                                        if (i1 != 0) name = s1.Substring(0, i1);
                                        s1 = s1.Substring(i1 + 1);

                                        i1 = s1.IndexOf(',');
                                        if (i1 != -1)
                                        {
                                            if (i1 != 0) var1 = s1.Substring(0, i1);
                                            s1 = s1.Substring(i1 + 1);
                                        
                                            i1 = s1.IndexOf(',');
                                            if (i1 != -1)
                                            {
                                                if (i1 != 0) var2 = s1.Substring(0, i1);
                                                s1 = s1.Substring(i1 + 1);
                                        
                                                i1 = s1.IndexOf(',');
                                                if (i1 != -1)
                                                {
                                                    if (i1 != 0) var3 = s1.Substring(0, i1);
                                                    s1 = s1.Substring(i1 + 1);

                                                    i1 = s1.IndexOf(',');
                                                    if (i1 != -1)
                                                    {
                                                        if (i1 != 0) sv1 = s1.Substring(0, i1);
                                                        s1 = s1.Substring(i1 + 1);

                                                        i1 = s1.IndexOf(',');
                                                        if (i1 != -1)
                                                        {
                                                            if (i1 != 0) sv2 = s1.Substring(0, i1);
                                                            // sv3 takes everything after the sixth comma,
                                                            // including any further commas, so extra fields end
                                                            // up inside sv3.
                                                            sv3 = s1.Substring(i1 + 1);

                                                            // rep is true only when all six separators were
                                                            // found. With fewer, the fields filled so far keep
                                                            // their values but the method returns false.
                                                            rep = true;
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
                            {
                                name = "Bad Hash";
                            }
                        }
                        else
                        {
                            name = "no ',' !!!";
                        }
                    }
                    else
                    {
                        name = "decrypt problem";
                    }
                }
                else
                {
                    name = "no datas";
                }



            }
            catch (Exception ex)
            {
                // Exceptions from the decrypt call or the checksum parse end up here and leave rep
                // false.
                errorT = "Error extraitMatru:" + ex.Message.ToString();
            }

            return rep;

        }

        public UInt32 calculeHash(string name)
        {
            // A null or empty string gives 0, the same as a non-empty string whose characters sum
            // to 0.
            if (name == null || name.Length == 0) return 0;

            UInt32 ikey = 0;
            int klen = name.Length;

            for (int i = 0; i < klen; i++)
            {
                // The hash is the plain sum of UTF-16 code units, so character order does not
                // matter: "ab" and "ba" both give 195. In the default unchecked context the sum
                // wraps past UInt32.MaxValue.
                ikey += name[i];
            }

            return ikey;
        }




    }
}
