/*
 * Reads and writes dashboards (Applications table), dashboard items (ApplicationItems) and licence
 * rows (Licences) in SQL Server through ADO.NET. Each method that opens a connection creates its
 * own SqlConnection: reads use myConnectionStringRead and writes use myConnectionString. It closes
 * and disposes that connection in a finally block, so no connection outlives a call. Exceptions do
 * not reach callers of those methods: the catch copies the message into the shared error field,
 * and most methods also pass it to AjouteDebugSQL. Inserts read the new key back with Select
 * @@Identity on the same connection and store it in the passed object's compteur. Dashboard
 * deletion recurses through rows whose level holds the parent's key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.IO.Compression;
using System.Net.Mail;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one item into ApplicationItems and writes the generated key into user.compteur.
        /// On any failure compteur keeps its previous value, and the only trace is the error field
        /// and the debug log.
        /// </summary>
        public void TVTDashboardItemAddSQL(TVTDashboardItem user)
        {
            // Declared outside the try so the finally block can still close and dispose it when
            // Open or a command throws.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "INSERT INTO ApplicationItems(" +
                    "[dashboard]" +
                    ",[type1]" +
                    ",[mid]" +
                    ",[order1]" +
                    ",[name]" +
                    ",[Param1]" +
                    ",[Param2]" +
                    ",[Param3]" +
                    ",[Param4]" +
                    ",[Param5]" +
                    ") VALUES (";
                    // dashboard, type, mid and order are pasted in as single-quoted text from
                    // their ToString form. Example: dashboard 12, type 2, mid 5 and order 3 give
                    // VALUES ('12','2','5','3', ahead of the parameter placeholders.
                    sql = sql + "'" + user.dashboard + "'" + ",";
                    sql = sql + "'" + user.type + "'" + ",";
                    sql = sql + "'" + user.mid + "'" + ",";
                    sql = sql + "'" + user.order + "'" + ",";
                    // The remaining six values are sent as parameters, bound below under the same
                    // names, so their text is not spliced into the statement.
                    sql += "@name" + ",";
                    sql += "@Param1" + ",";
                    sql += "@Param2" + ",";
                    sql += "@Param3" + ",";
                    sql += "@Param4" + ",";
                    sql += "@Param5" + "); ";

                    SqlCommand myCommand = new SqlCommand(sql);
                    // Each parameter is declared NVarChar with an explicit size: 255 for name and
                    // 4000 for each Param. SqlClient sends at most that many characters of the
                    // value.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same still-open connection right after the insert,
                    // so it returns the identity value that insert produced in this session. The
                    // parameters left on the reused command are ignored by this SELECT.
                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // ExecuteScalar returns the identity as a numeric object; Convert.ToInt32
                    // turns it into the int key.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception exp)
            {
                // The method returns normally after a failure, so a caller has to inspect error to
                // know the insert did not happen. error keeps only the latest message.
                error = exp.Message;
                AjouteDebugSQL("TVTDashboardAdd: error:" + error);
            }
            finally
            {
                // Close is called only when Open succeeded; Dispose runs whenever the object was
                // created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }



        }
        /// <summary>
        /// Inserts every item of dashboard.ldi in list order over one connection and writes each
        /// item's new key into its compteur. No transaction wraps the loop, so an exception stops
        /// at the failing item: earlier items stay inserted with their keys set and later items are
        /// untouched. Unlike the single-item insert, the failure is stored in error but not logged.
        /// </summary>
        public void TVTDashboardItemAddAllSQL(TVTDashboard dashboard)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null ldi throws here inside the try, so the only result is a message in
                    // error.
                    for (int k = 0; k < dashboard.ldi.Count; k++)
                    {
                        TVTDashboardItem user = dashboard.ldi[k];
                        // Builds the same statement as the single-item insert, with a new command
                        // for each item.
                        String sql = "INSERT INTO ApplicationItems(" +
                    "[dashboard]" +
                    ",[type1]" +
                    ",[mid]" +
                    ",[order1]" +
                    ",[name]" +
                    ",[Param1]" +
                    ",[Param2]" +
                    ",[Param3]" +
                    ",[Param4]" +
                    ",[Param5]" +
                    ") VALUES (";
                        sql = sql + "'" + user.dashboard + "'" + ",";
                        sql = sql + "'" + user.type + "'" + ",";
                        sql = sql + "'" + user.mid + "'" + ",";
                        sql = sql + "'" + user.order + "'" + ",";
                        sql += "@name" + ",";
                        sql += "@Param1" + ",";
                        sql += "@Param2" + ",";
                        sql += "@Param3" + ",";
                        sql += "@Param4" + ",";
                        sql += "@Param5" + "); ";

                        SqlCommand myCommand = new SqlCommand(sql);
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        sql = "Select @@Identity";
                        myCommand.CommandText = sql;
                        // Reading the identity right after each insert ties the key to that item.
                        // Item k gets the key of the k-th insert.
                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                // The failure is not written to the debug log here.
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }



        }
        /// <summary>
        /// Returns the company's dashboards sorted by name. When the company has none, it first
        /// creates a default "Master Level" dashboard and returns a list holding only that one. On
        /// error it returns whatever rows were collected before the failure, possibly an empty
        /// list, never null.
        /// </summary>
        public List<TVTDashboard> getTVTDashboardListSQL(int company_ID)
        {
            List<TVTDashboard> sl = new List<TVTDashboard>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID is formatted as a plain integer. With 7 the filter reads WHERE
                    // ((Applications.company_ID)=7).
                    String sql = "SELECT * FROM Applications" +
                    " WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    // Columns are read by position because of SELECT *: 0 compteur, 1 company_ID,
                    // 2 name, 3 Bdds, 4 level, 5 to 9 Param1 to Param5, 10 dirType. A NULL column
                    // leaves that field at the default of a new TVTDashboard.
                    while (myReader.Read())
                    {
                        TVTDashboard user = new TVTDashboard();
                        if (!myReader.IsDBNull(0))
                        {
                            user.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            user.company_ID = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            user.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            user.Bdds = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            user.level = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            user.Param1 = myReader.GetString(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            user.Param2 = myReader.GetString(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            user.Param3 = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            user.Param4 = myReader.GetString(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            user.Param5 = myReader.GetString(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            user.dirType = myReader.GetInt32(10);
                        }


                        sl.Add(user);
                    }
                    // The reader is closed before the connection is closed or replaced in the
                    // seeding branch below.
                    myReader.Close();
                    myReader.Dispose();

                    // An empty result is the only trigger for creating the default dashboard. A
                    // company that already has rows is never seeded again by this method.
                    if (sl.Count == 0)
                    {
                        // The read connection is released here because the variable is reassigned
                        // next. Without this, the finally block would only see the new connection
                        // and the first one would stay open.
                        if (myConnection.State == ConnectionState.Open) {
                            myConnection.Close();
                        }
                        myConnection.Dispose();

                        // The seeding insert needs the write connection string, so a second
                        // connection is opened.
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            sql = "INSERT INTO Applications(" +
                    "[name]" +
                    ",[level]" +
                    ",[dirType]" +
                    ",[company_ID]" +
                    ") VALUES (";
                            sql += "@name" + ",";
                            // level 0 and dirType 1 are written as quoted literals. The returned
                            // object is given the same values below.
                            sql = sql + "'0'" + ",";
                            sql = sql + "'1'" + ",";
                            sql = sql + "'" + company_ID.ToString() + "'); ";

                            myCommand = new SqlCommand(sql);
                            // This name parameter is sized 50, and "Master Level" fits within it.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            sql = "Select @@Identity";
                            myCommand.CommandText = sql;

                            TVTDashboard user = new TVTDashboard();
                            // Only compteur comes from the database. Bdds and Param1 to Param5
                            // keep their defaults on the returned object and are not read back.
                            user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            user.level = 0;
                            user.dirType = 1;
                            user.name = "Master Level";
                            user.company_ID = company_ID;

                            sl.Add(user);

                            myCommand.Dispose();
                        }
                    }

                }

            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL(error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return sl;
        }

        /// <summary>
        /// Overwrites name, Bdds, Level, dirType and Param1 to Param5 of the Applications row whose
        /// Compteur equals user.compteur. company_ID is left unchanged. If no row has that key,
        /// nothing changes and error stays as it was. Param2 and the statement text are written to
        /// the debug log before execution.
        /// </summary>
        public void TVTDashboardUpdateSQL(TVTDashboard user)
        {

            AjouteDebugSQL("TVTDashboardUpdate user.Param2=" + user.Param2);


            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sql = "UPDATE Applications SET Applications.[name]=@name" +
                        ",Applications.[Bdds]=@Bdds";
                    // level and dirType go in as quoted integer text. With level 4 and dirType 1
                    // this appends ,Applications.[Level]='4',Applications.[dirType]='1'.
                    sql += ",Applications.[Level]='" + user.level.ToString() + "'";
                    sql += ",Applications.[dirType]='" + user.dirType.ToString() + "'";
                    sql += ",Applications.[Param1]=@Param1";
                    sql += ",Applications.[Param2]=@Param2";
                    sql += ",Applications.[Param3]=@Param3";
                    sql += ",Applications.[Param4]=@Param4";
                    sql += ",Applications.[Param5]=@Param5";

                    // The key is formatted as an integer, so compteur 15 yields WHERE
                    // ((Applications.Compteur)=15).
                    sql += " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + "); ";

                    // The logged text shows the parameter placeholders, not the values bound
                    // below.
                    AjouteDebugSQL("TVTDashboardUpdate:" + sql);

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("TVTDashboardUpdate: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes dashboard id together with its items. When dirType is 1, it first deletes, depth
        /// first, every dashboard whose level equals id, along with their own descendants. The
        /// caller must pass an already open connection: this method neither opens nor closes it and
        /// has no catch, so any exception goes back to the caller. The same connection is handed
        /// unchanged to every recursive call.
        /// </summary>
        public void TVTDashboardDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            if (dirType == 1)
            {
                // Rows whose level equals id are treated as this dashboard's children.
                String sql = "SELECT * FROM Applications" +
                    " WHERE ((Applications.level)=" + id.ToString() + ");"; ;

                // Child keys are collected first and the reader is closed before recursing. The
                // recursive calls run commands on this same connection, which SqlClient refuses
                // while a reader is still open on it unless multiple active result sets are
                // enabled.
                List<int> pid = new List<int>();

                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int sid = 0;

                    if (!myReader.IsDBNull(0))
                    {
                        sid = myReader.GetInt32(0);
                    }

                    // A NULL or 0 key is skipped, so no recursive call is made for id 0.
                    if (sid != 0)
                    {
                        pid.Add(sid);
                    }
                }
                myReader.Close();
                myReader.Dispose();

                // Trace: dashboard 5 has children 8 and 9, and 8 has child 11. The deletes run in
                // this order: items of 11, row 11, items of 8, row 8, items of 9, row 9, items of
                // 5, row 5.
                for (int k = 0; k < pid.Count; k++)
                {
                    TVTDashboardDelete1SQL(ref myConnection, pid[k], dirType);
                }
            }
            // Items are removed before their dashboard row. With a dirType other than 1, only this
            // dashboard's items and row are deleted, and any rows whose level points to it remain.
            String sql1 = "DELETE FROM ApplicationItems" +
                " WHERE ((ApplicationItems.dashboard)=" + id.ToString() + ");"; ;

            SqlCommand myCommand1 = new SqlCommand(sql1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();

            String sql2 = "DELETE FROM Applications" +
                " WHERE ((Applications.Compteur)=" + id.ToString() + ");"; ;

            SqlCommand myCommand2 = new SqlCommand(sql2);
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();


        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete on it. No transaction is used, so
        /// a failure partway leaves the deletions already executed in place. The exception message
        /// is stored in error but not logged.
        /// </summary>
        public void TVTDashboardDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    TVTDashboardDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts a new Applications row under the company_ID argument and writes the generated
        /// key into user.compteur. user.company_ID is neither read nor updated. On failure compteur
        /// is unchanged and only error records the message.
        /// </summary>
        public void TVTDashboardAddSQL(TVTDashboard user, int company_ID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "INSERT INTO Applications(" +
                    "[company_ID]" +
                    ",[name]" +
                    ",[Bdds]" +
                    ",[Level]" +
                    ",[dirType]" +
                    ",[Param1]" +
                    ",[Param2]" +
                    ",[Param3]" +
                    ",[Param4]" +
                    ",[Param5]" +
                    ") VALUES (";
                    // company_ID, level and dirType are spliced in as quoted text, while name,
                    // Bdds and the Params travel as parameters.
                    sql = sql + "'" + company_ID.ToString() + "'" + ",";
                    sql += "@name" + ",";
                    sql += "@Bdds" + ",";
                    sql = sql + "'" + user.level + "'" + ",";
                    sql = sql + "'" + user.dirType + "'" + ",";
                    sql += "@Param1" + ",";
                    sql += "@Param2" + ",";
                    sql += "@Param3" + ",";
                    sql += "@Param4" + ",";
                    sql += "@Param5" + "); ";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", System.Data.SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // The key is read on the same connection immediately after the insert, before
                    // the command is disposed.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Loads licence rows in one of three ways. Mode 1 selects by exact name and ignores
        /// dashboard. Mode 2 returns every row. Mode 0, and any other value, selects rows whose
        /// level equals dashboard. Returns an empty or partial list on error, never null.
        /// </summary>
        public List<TVTLicenceItem> getTVTLicenceItemListSQL(int dashboard, int mode = 0, String name = "")
        {
            List<TVTLicenceItem> sl = new List<TVTLicenceItem>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM Licences" +
                    " WHERE ((Licences.level)=" + dashboard.ToString() + ");";
                    // The mode checks run after the default query is built, so they replace it.
                    // That is why an unknown mode falls back to the level filter.
                    if (mode==1)
                    {
                        sql = "SELECT * FROM Licences" +
                    " WHERE ((Licences.name)=@name);";
                    }
                    if (mode == 2)
                    {
                        sql = "SELECT * FROM Licences;";
                    }


                    SqlCommand myCommand = new SqlCommand(sql);
                    if (mode == 1)
                    {
                        // A null name is bound as the empty string, so the parameter always
                        // carries a value. It then matches only rows whose name is the empty
                        // string.
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = name ?? "";
                    }
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTLicenceItem user = new TVTLicenceItem();
                        // Positional mapping: 0 compteur, 1 level, 2 name, 3 Param1, 4 Param2, 5
                        // Param3. A NULL column leaves the field at the default of a new
                        // TVTLicenceItem.
                        if (!myReader.IsDBNull(0))
                        {
                            user.compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            user.level = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            user.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            user.Param1 = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            user.Param2 = myReader.GetString(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            user.Param3 = myReader.GetString(5);
                        }
                        // putArgument runs only after every column of the row has been copied, so
                        // it sees this row's values.
                        user.putArgument();

                        sl.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("getTVTLicenceList: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return sl;
        }
       
        /// <summary>
        /// Updates name and Param1 to Param3 of the Licences row whose Compteur equals
        /// user.compteur. level is not changed. A key that matches no row changes nothing and sets
        /// no error.
        /// </summary>
        public void TVTLicenceItemsUpdateSQL(TVTLicenceItem user)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The parameter values are bound below, while the key is spliced in as integer
                    // text.
                    String sql = "UPDATE Licences SET Licences.[name]=@name" +
                        ",Licences.[Param1]=@Param1" +
                        ",Licences.[Param2]=@Param2" +
                        ",Licences.[Param3]=@Param3"
                        +
                    " WHERE ((Licences.Compteur)=" + user.compteur.ToString() + "); ";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("TVTLicenceUpdate: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Saves a licence's item lists over one connection. Items in ldi with compteur 0 are
        /// inserted and get their new key. Other ldi items are updated by key. Every item in ldiD
        /// is then deleted by key. Returns true when at least one insert completed. No transaction
        /// is used, so an exception stops processing where it happened, and the return value
        /// reflects only inserts made before it.
        /// </summary>
        public Boolean TVTLicenceItemsUpdateAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            Boolean fCreated = false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int k = 0; k < dashboard.ldi.Count; k++)
                        {

                            TVTLicenceItem user = dashboard.ldi[k];
                            // compteur 0 marks an item that has never been stored; any other value
                            // is taken as an existing row key.
                            if (user.compteur == 0)
                            {
                                String sql1 = "INSERT INTO Licences(" +
                            "[level]" +
                            ",[name]" +
                            ",[Param1]" +
                            ",[Param2]" +
                            ",[Param3]" +
                            ") VALUES (";
                                // level is the only value spliced in as quoted text. name and the
                                // three Params are parameters.
                                sql1 = sql1 + "'" + user.level + "'" + ",";
                                sql1 += "@name" + ",";
                                sql1 += "@Param1"+ ",";
                                sql1 += "@Param2" + ",";
                                sql1 += "@Param3" + "); ";

                                SqlCommand myCommand = new SqlCommand(sql1);
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                String sql = "Select @@Identity";
                                myCommand.CommandText = sql;
                                // The new key is written back into the list item, so saving the
                                // same list again updates this row instead of inserting it a
                                // second time.
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();
                                // Set only after the key has been read, so true means at least one
                                // insert fully completed.
                                fCreated = true;
                            }
                            else
                            {
                                // The update leaves level untouched, so an item cannot be moved to
                                // another level through this path.
                                String sql1 = "UPDATE Licences SET Licences.[name]=@name"
                                + ",Licences.[Param1]=@Param1"
                                + ",Licences.[Param2]=@Param2"
                                + ",Licences.[Param3]=@Param3"
                                +
                            " WHERE ((Licences.Compteur)=" + user.compteur.ToString() + "); ";
                                SqlCommand myCommand = new SqlCommand(sql1);
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
                            }


                        }
                    }
                    // Deletions run after all inserts and updates. Each uses the item's compteur
                    // as the key, so an item with compteur 0 removes only a row whose key is 0.
                    if (dashboard.ldiD!=null&&dashboard.ldiD.Count>0)
                    {
                        for (int k = 0; k < dashboard.ldiD.Count; k++)
                        {
                            TVTLicenceItem user = dashboard.ldiD[k];
                            String sql3 = "DELETE FROM Licences WHERE " +
                 "((Licences.compteur)=" + user.compteur.ToString() + ");";
                            SqlCommand myCommand3 = new SqlCommand(sql3);
                            myCommand3.Connection = myConnection;
                            myCommand3.ExecuteNonQuery();

                            myCommand3.Dispose();
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("TVTLicenceItemsUpdateAllCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }



            // If an exception occurs after an insert, this still returns true even though later
            // items were not saved.
            return fCreated;
        }
        /// <summary>
        /// Deletes the single Licences row whose compteur equals id. A key with no match deletes
        /// nothing. Failures are stored in error without logging.
        /// </summary>
        public void TVTLicenceItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // id is formatted as an integer, so 42 gives WHERE ((Licences.compteur)=42).
                    String sql = "DELETE FROM Licences WHERE " +
                        "((Licences.compteur)=" + id.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Removes every row of Licences, whatever its level. Failures are stored in error without
        /// logging.
        /// </summary>
        public void TVTLicenceItemClearSQL()
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sql = "DELETE FROM Licences;";

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes every Licences row whose level equals dashboard.level. The item lists ldi and
        /// ldiD of the passed object are not consulted. Failures are stored in error without
        /// logging.
        /// </summary>
        public void TVTLicenceItemDeleteAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // With dashboard.level 3 the statement is DELETE FROM Licences WHERE
                    // ((Licences.level)=3);
                    String sql = "DELETE FROM Licences WHERE " +
                        "((Licences.level)=" + dashboard.level.ToString() + ");";



                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
    }
}
