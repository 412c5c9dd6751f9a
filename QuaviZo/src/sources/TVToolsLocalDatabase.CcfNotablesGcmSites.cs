/*
 * Stores and loads two parallel tables of notable-unit entries (CCFUniteNotables3 and
 * CCFUniteNotables4), a single-row CCF modification timestamp, and GCMSite records in SQL Server.
 * Each method opens its own connection and runs parameterised statements. Reads use
 * myConnectionStringRead and writes use myConnectionString. Failures are never thrown to the
 * caller: the message goes into the shared error field and to AjouteDebugSQL, and the method
 * returns whatever it had built so far. getGCMSites1SQL is the only method that reuses one open
 * connection across calls, passing it to getGCMSitesOnlyOneSQL for each site id found in
 * GCMSiteUsers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region ccfuninotable==========================================
        /// <summary>
        /// Returns notables from CCFUniteNotables3. An id of 0 returns every row ordered by
        /// myorder; any other id returns only rows whose compteur equals it, so the list is empty
        /// when no row matches. On error the list holds only the rows read before the failure.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables3SQL(int id)
        {
            // Created before the try so the method returns an empty list, never null, when opening
            // or querying fails.
            List<CCFUniteNotable> temp = new List<CCFUniteNotable>();

            // Declared outside the try so the finally block can close and dispose it whatever
            // happened inside.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    // Selects the query by id: 0 means all rows in myorder order, and any other
                    // value means a lookup by compteur.
                    if (id==0)
                        sql = "SELECT * FROM CCFUniteNotables3 ORDER BY CCFUniteNotables3.myorder;";
                    else
                        sql = "SELECT * FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    // The @id parameter is added only when the filtered query is in use, because
                    // the unfiltered query has no placeholder.
                    if (id!=0)
                        cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    // Columns are read by position from SELECT *, so this mapping assumes the
                    // table's column order: 0 compteur, 1 Name, 2 dt, 3 unite, 4 Objet, 5 Color, 6
                    // styleText, 7 myorder.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        CCFUniteNotable user = new CCFUniteNotable();
                        // Each column is checked for NULL first; a NULL column leaves that
                        // property at the default set by the CCFUniteNotable constructor instead
                        // of throwing.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.Name = reader.GetString(1);
                        if (!reader.IsDBNull(2)) user.dt = reader.GetDateTime(2);
                        if (!reader.IsDBNull(3)) user.unite = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.Objet = reader.GetString(4);
                        if (!reader.IsDBNull(5)) user.Color = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.styleText = reader.GetInt32(6);
                        // The myorder column is loaded into the order property, and the update and
                        // insert methods write it back to the same column.
                        if (!reader.IsDBNull(7)) user.order = reader.GetInt32(7);
                        temp.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // Stores the message in the shared error field, so a later failure in any method
                // of this class overwrites it.
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotables3SQL: error=" + error);
            }
            finally
            {
                // Runs on both success and failure. It closes the connection only if Open
                // succeeded, then disposes it.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (temp);
        }

        /// <summary>
        /// Overwrites every editable column of the CCFUniteNotables3 row whose compteur equals
        /// user.compteur. If no row matches, nothing changes and no error is recorded.
        /// </summary>
        public void CCFUniteNotable3UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                // Writes go through myConnectionString, while the read methods use
                // myConnectionStringRead.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    // compteur is only the key in the WHERE clause and is never changed by the
                    // update.
                    sql = "UPDATE CCFUniteNotables3 SET CCFUniteNotables3.[Name]=@Name,CCFUniteNotables3.[dt]=@dt,CCFUniteNotables3.[unite]=@unite,CCFUniteNotables3.[Objet]=@objet,CCFUniteNotables3.[Color]=@Color,CCFUniteNotables3.[styleText]=@styleText,CCFUniteNotables3.[myorder]=@order WHERE ((CCFUniteNotables3.compteur)=@compteur);";
                    AjouteDebugSQL("FloorsUpdateSQL:" + sql);
                    SqlCommand cmd = new SqlCommand(sql);
                    // A null Name is stored as an empty string, so after a round trip through the
                    // database the read methods return "" for it, not null.
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    // dt is sent as is, so an unset DateTime property is written as its default
                    // value.
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite == null ? "" : user.unite;
                    // A size of -1 sends Objet as nvarchar(max). The fixed sizes 255 and 512 on
                    // Name and unite limit how many characters those parameters carry.
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, -1).Value = user.Objet == null ? "" : user.Objet;
                    cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value = user.Color;
                    cmd.Parameters.Add("@styleText", System.Data.SqlDbType.Int).Value = user.styleText;
                    cmd.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                    // The row to update is chosen by compteur, normally the value that
                    // getCCFUniteNotables3SQL or CCFUniteNotable3AddSQL set on the object.
                    cmd.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CCFUniteNotableUpdate3SQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every row from CCFUniteNotables3 with no filter.
        /// </summary>
        public void CCFUniteNotable3DeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM CCFUniteNotables3;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables3 row whose compteur equals id. An id with no matching row
        /// changes nothing.
        /// </summary>
        public void CCFUniteNotable3DeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM CCFUniteNotables3 WHERE (((CCFUniteNotables3.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3DeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts user as a new CCFUniteNotables3 row and stores the new identity value in
        /// user.compteur. An empty Name inserts nothing and leaves compteur unchanged, while a null
        /// Name is inserted as "".
        /// </summary>
        public void CCFUniteNotable3AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The empty-name check runs after Open, so the early return still passes
                    // through the finally block that closes the connection.
                    if (user.Name == "")
                    {
                        return;
                    }
                    string sql;
                    // compteur is left out of the column list because the database assigns it. The
                    // myorder column takes user.order.
                    sql = "INSERT INTO CCFUniteNotables3([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                    sql += "@Name,@Color,@styleText,@myorder,@dt,@unite,@Objet);";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value = user.Color;
                    cmd.Parameters.Add("@styleText", System.Data.SqlDbType.Int).Value = user.styleText;
                    cmd.Parameters.Add("@myorder", System.Data.SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite == null ? "" : user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, -1).Value = user.Objet == null ? "" : user.Objet;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    // The same command object and connection are reused so that @@Identity reads
                    // the identity produced by the insert just run in this session.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    // For example, if the database assigns 57 to the new row, user.compteur
                    // becomes 57, and the caller can then pass the object to
                    // CCFUniteNotable3UpdateSQL.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable3AddSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        #endregion

        #region ccfuninotable==========================================
        /// <summary>
        /// Works the same way as getCCFUniteNotables3SQL but reads CCFUniteNotables4: an id of 0
        /// returns all rows ordered by myorder, and any other id filters on compteur.
        /// </summary>
        public List<CCFUniteNotable> getCCFUniteNotables4SQL(int id)
        {
            List<CCFUniteNotable> temp = new List<CCFUniteNotable>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    if (id == 0)
                        sql = "SELECT * FROM CCFUniteNotables4 ORDER BY CCFUniteNotables4.myorder;";
                    else
                        sql = "SELECT * FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    if (id != 0)
                        cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    // Uses the same positional column mapping as the table-3 reader, so both
                    // tables must share that column order.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        CCFUniteNotable user = new CCFUniteNotable();
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.Name = reader.GetString(1);
                        if (!reader.IsDBNull(2)) user.dt = reader.GetDateTime(2);
                        if (!reader.IsDBNull(3)) user.unite = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.Objet = reader.GetString(4);
                        if (!reader.IsDBNull(5)) user.Color = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.styleText = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) user.order = reader.GetInt32(7);
                        temp.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotables4SQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (temp);
        }

        /// <summary>
        /// Overwrites the editable columns of the CCFUniteNotables4 row matching user.compteur.
        /// Null strings are written as "", and no error is recorded when no row matches.
        /// </summary>
        public void CCFUniteNotable4UpdateSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "UPDATE CCFUniteNotables4 SET CCFUniteNotables4.[Name]=@Name,CCFUniteNotables4.[dt]=@dt,CCFUniteNotables4.[unite]=@unite,CCFUniteNotables4.[Objet]=@objet,CCFUniteNotables4.[Color]=@Color,CCFUniteNotables4.[styleText]=@styleText,CCFUniteNotables4.[myorder]=@order WHERE ((CCFUniteNotables4.compteur)=@compteur);";
                    AjouteDebugSQL("FloorsUpdateSQL:" + sql);
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite == null ? "" : user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, -1).Value = user.Objet == null ? "" : user.Objet;
                    cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value = user.Color;
                    cmd.Parameters.Add("@styleText", System.Data.SqlDbType.Int).Value = user.styleText;
                    cmd.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CCFUniteNotable4UpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every row from CCFUniteNotables4.
        /// </summary>
        public void CCFUniteNotable4DeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM CCFUniteNotables4;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteAllSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the CCFUniteNotables4 row whose compteur equals id.
        /// </summary>
        public void CCFUniteNotable4DeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM CCFUniteNotables4 WHERE (((CCFUniteNotables4.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4DeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        public void CCFUniteNotable4AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // An empty Name returns before the insert, and the finally block still closes
                    // the connection.
                    if (user.Name == "")
                    {
                        return;
                    }
                    string sql;
                    sql = "INSERT INTO CCFUniteNotables4([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                    sql += "@Name,@Color,@styleText,@myorder,@dt,@unite,@Objet);";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    cmd.Parameters.Add("@Color", System.Data.SqlDbType.Int).Value = user.Color;
                    cmd.Parameters.Add("@styleText", System.Data.SqlDbType.Int).Value = user.styleText;
                    cmd.Parameters.Add("@myorder", System.Data.SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;
                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite == null ? "" : user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, -1).Value = user.Objet == null ? "" : user.Objet;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4AddSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        #endregion

        #region  CCF
        /// <summary>
        /// Returns the dt of the most recent CCF row. The result is 1 January 1900 when the table
        /// is empty, when dt is NULL, or when the query fails.
        /// </summary>
        public DateTime CCFgetModifiedTimeSQL()
        {
            // This sentinel date is what callers receive whenever no timestamp could be read.
            DateTime temp = new DateTime(1900, 1, 1);

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Sorting by dt descending puts the newest timestamp in the first row, and
                    // only that row is read.
                    string sql = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    SqlDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        // Column 1 is read as dt with no NULL check. A NULL there throws inside
                        // the try, so the 1900 value is returned and the error is logged.
                        temp = reader.GetDateTime(1);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CCFgetModifiedTimeSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (temp);
        }

        /// <summary>
        /// Records the current local time in CCF. It inserts a first row when the table is empty,
        /// and otherwise updates the newest row, so the table normally holds a single timestamp
        /// row.
        /// </summary>
        public void CCFsetModifiedTimeSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    SqlCommand cmd;
                    bool first = true;
                    int compteur = 0;
                    // The newest row by dt is the one that gets updated, which matches the row
                    // that CCFgetModifiedTimeSQL reads.
                    sql = "SELECT * FROM CCF ORDER BY CCF.dt DESC;";
                    cmd = new SqlCommand (sql);
                    cmd.Connection = myConnection;
                    SqlDataReader reader = cmd.ExecuteReader();
                    // first stays true only when the table has no rows, and that decides between
                    // insert and update below.
                    if (reader.Read())
                    {
                        first = false;
                        // Column 0 is taken as the key compteur. If it is NULL, compteur keeps its
                        // initial 0.
                        if (!reader.IsDBNull(0)) compteur = reader.GetInt32(0);
                    }
                    // The reader is closed before the next command runs on the same connection,
                    // because the connection allows only one open reader unless multiple active
                    // result sets are enabled.
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();

                    // An empty table gets a new row holding only dt; the other columns are left to
                    // their database defaults.
                    if (first)
                    {
                        sql = "INSERT INTO CCF([dt]) VALUES (";
                        sql += "@dt);";
                        cmd = new SqlCommand(sql);
                        cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Connection = myConnection;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        // Refreshes dt on the existing row found above, identified by its
                        // compteur.
                        sql = "UPDATE CCF SET CCF.[dt]=@dt WHERE ((CCF.compteur)=@compteur);";
                        cmd = new SqlCommand(sql);
                        cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = compteur;
                        cmd.Connection = myConnection;
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFsetModifiedTimeSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        #endregion

        #region GCMSite==========================================
        /// <summary>
        /// Returns GCMSites rows. An id of 0 returns all sites ordered by Name, and any other id
        /// returns only the site whose compteur equals it.
        /// </summary>
        public List<GCMSite> getGCMSitesSQL(int id)
        {
            List<GCMSite> temp = new List<GCMSite>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    SqlCommand cmd;
                    // Each branch builds its own command. Only the filtered query receives the @id
                    // parameter.
                    if (id == 0)
                    {
                        sql = "SELECT * FROM GCMSites ORDER BY GCMSites.Name;";
                        cmd = new SqlCommand(sql);
                        cmd.Connection = myConnection;
                    }
                    else
                    {
                        sql = "SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=@id));";
                        cmd = new SqlCommand(sql);
                        cmd.Connection = myConnection;
                        cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }
                    // Columns are read by position: 0 compteur, 1 Name, 2 Centre, 3 Designation, 4
                    // Centre1, 5 fermetures, 6 jour, 7 specialite, 8 horaire, 9 telephone. Each is
                    // skipped when NULL.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        GCMSite user = new GCMSite();
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.Name = reader.GetString(1);
                        if (!reader.IsDBNull(2)) user.Centre = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.Designation = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.Centre1 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) user.fermetures = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.jour = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.specialite = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.horaire = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.telephone = reader.GetString(9);
                        temp.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // The log text differs from the method name, so search for this exact string when
                // tracing a failure from this method.
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (temp);
        }

        /// <summary>
        /// Loads one GCMSite by compteur using a connection the caller has already opened. This
        /// method neither opens nor closes it, so the caller owns its lifetime.
        /// </summary>
        public GCMSite getGCMSitesOnlyOneSQL(SqlConnection myConnection,int id)
        {
            // Stays null when no row matches or the query fails, so callers must check for null
            // before using the result.
            GCMSite user = null;

            // There is no finally block here: the connection belongs to the caller, and on error
            // the command and reader are simply abandoned.
            try
            {
                string sql;
                SqlCommand cmd;
                sql = "SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=@id));";
                cmd = new SqlCommand(sql);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                SqlDataReader reader = cmd.ExecuteReader();
                // The loop creates a fresh object for every row, so if several rows matched, only
                // the last one would be returned.
                while (reader.Read())
                {
                    user = new GCMSite();
                    if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) user.Name = reader.GetString(1);
                    if (!reader.IsDBNull(2)) user.Centre = reader.GetString(2);
                    if (!reader.IsDBNull(3)) user.Designation = reader.GetString(3);
                    if (!reader.IsDBNull(4)) user.Centre1 = reader.GetString(4);
                    if (!reader.IsDBNull(5)) user.fermetures = reader.GetString(5);
                    if (!reader.IsDBNull(6)) user.jour = reader.GetString(6);
                    if (!reader.IsDBNull(7)) user.specialite = reader.GetString(7);
                    if (!reader.IsDBNull(8)) user.horaire = reader.GetString(8);
                    if (!reader.IsDBNull(9)) user.telephone = reader.GetString(9);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
            }

            return (user);
        }

        /// <summary>
        /// Returns the sites linked to user id in two steps. First it collects site ids from the
        /// GCMSiteUsers rows whose idUser equals id, then it loads each site with
        /// getGCMSitesOnlyOneSQL on the same connection.
        /// </summary>
        public List<GCMSite> getGCMSites1SQL( int id)
        {
            List<GCMSite> temp = new List<GCMSite>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    SqlCommand cmd;
                    // Site ids are buffered here so the reader can be closed before any per-site
                    // query runs on this connection.
                    List<int> userTemp = new List<int>();
                    // Column 1 of GCMSiteUsers is taken as the linked site's compteur.
                    sql = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idUser)=@id));";
                    cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Link rows with a NULL site column are skipped.
                        if (!reader.IsDBNull(1))
                        {
                            int sitecompteur = reader.GetInt32(1);
                            userTemp.Add(sitecompteur);
                        }
                    }
                    // Closing the reader frees the connection for the getGCMSitesOnlyOneSQL calls
                    // below.
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                    if (userTemp.Count > 0)
                    {
                        for (int i = 0; i < userTemp.Count; i++)
                        {
                            // For example, links to sites 4 and 9 give two lookups. If site 9 no
                            // longer exists, the lookup returns null and the result holds only
                            // site 4. The list follows link order, not Name order, and duplicate
                            // links produce duplicate entries.
                            GCMSite s = getGCMSitesOnlyOneSQL(myConnection,userTemp[i]);
                            if (s != null) temp.Add(s);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getGCMSiteUsersSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return (temp);
        }

        /// <summary>
        /// Overwrites every editable column of the GCMSites row matching user.compteur. Null
        /// strings are sent as "".
        /// </summary>
        public void GCMSiteUpdateSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "UPDATE GCMSites SET GCMSites.[Name]=@Name,GCMSites.[Centre]=@Centre,GCMSites.[Designation]=@Designation,GCMSites.[Centre1]=@Centre1,GCMSites.[fermetures]=@fermetures,GCMSites.[jour]=@jour,GCMSites.[specialite]=@specialite,GCMSites.[horaire]=@horaire,GCMSites.[telephone]=@telephone WHERE ((GCMSites.compteur)=@compteur);";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name == null ? "" : user.Name;
                    // Parameters are matched by name, so the order in which they are added does
                    // not have to follow their order in the SQL text.
                    cmd.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    cmd.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre == null ? "" : user.Centre;
                    cmd.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = user.Designation == null ? "" : user.Designation;
                    // These six assignments write "" into the caller's object, so after the call
                    // those fields are empty strings rather than null. Name, Centre and
                    // Designation on the object are left as they were.
                    if (user.Centre1 == null) user.Centre1 = "";
                    if( user.fermetures==null)user.fermetures = "";
                    if( user.jour==null) user.jour = "";
                    if (user.horaire == null) user.horaire = "";
                    if (user.specialite == null) user.specialite = "";
                    if( user.telephone==null) user.telephone = "";
                    cmd.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre1 == null ? "" : user.Centre1;
                    // The free-text fields fermetures, jour and horaire are sent with size -1,
                    // which means nvarchar(max). The other string fields are sent with a size of
                    // 255.
                    cmd.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, -1).Value = user.fermetures == null ? "" : user.fermetures;
                    cmd.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, -1).Value = user.jour == null ? "" : user.jour;
                    cmd.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar,-1).Value = user.horaire == null ? "" : user.horaire;
                    cmd.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = user.specialite == null ? "" : user.specialite;
                    cmd.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = user.telephone == null ? "" : user.telephone;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("GCMSiteUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every row from GCMSites. Links in GCMSiteUsers are not touched here, so
        /// getGCMSites1SQL silently skips any link that points to a deleted site.
        /// </summary>
        public void GCMSiteDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM GCMSites;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteDeleteAllSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the GCMSites row whose compteur equals id. An unknown id changes nothing.
        /// </summary>
        public void GCMSiteDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sql;
                    sql = "DELETE FROM GCMSites WHERE (((GCMSites.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteDeleteSQ: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        #endregion
    }
}
