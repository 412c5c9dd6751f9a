/*
 * Reads and writes a SQL Server store of sites (GCMSites), user-to-site links (GCMSiteUsers), a
 * single modification timestamp (CCF) and entries of CCFUniteNotables4, all through ADO.NET. Reads
 * open a connection from myConnectionStringRead and writes from myConnectionString, except
 * getGCMSitesOnlyOneSQL, which borrows a connection the caller already opened. Every method opens
 * its own connection, runs one or two commands, and closes and disposes it in a finally block. No
 * method throws to its caller: a failure stores the message in the shared error field, logs it
 * through AjouteDebugSQL, and returns a default value or the partial list. Table rows map to
 * objects by column position, not by column name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one entry into CCFUniteNotables4 and then writes the new row's identity value
        /// back into user.compteur. A name of exactly "" skips the insert after the connection is
        /// opened, and the finally block still closes that connection. A null Name is not caught by
        /// that check.
        /// </summary>
        public void CCFUniteNotable4AddSQL(CCFUniteNotable user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if (user.Name == "") return;
                    // The seven column names pair up in order with the seven parameters below. The
                    // object's order member is stored in the myorder column.
                    String s = "INSERT INTO CCFUniteNotables4([Name],[Color],[styleText],[myorder],[dt],[unite],[Objet]) VALUES (";
                    s += "@name,";
                    s += "@Color,";
                    s += "@styleText,";
                    s += "@myorder,";
                    s += "@dt,";
                    s += "@unite,";
                    s += "@Objet);";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    // Color, styleText and order are stored as their ToString text. AddWithValue
                    // infers a string parameter type from that text, so any change to the column
                    // types must keep that text form accepted.
                    cmd.Parameters.AddWithValue("@Color", user.Color.ToString());
                    cmd.Parameters.AddWithValue("@styleText", user.styleText.ToString());
                    cmd.Parameters.AddWithValue("@myorder", user.order.ToString());
                    cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = user.dt;

                    cmd.Parameters.Add("@unite", System.Data.SqlDbType.NVarChar, 512).Value = user.unite;
                    cmd.Parameters.Add("@Objet", System.Data.SqlDbType.NVarChar, 4000).Value = user.Objet;

                    cmd.Connection = myConnection;

                    cmd.ExecuteNonQuery();
                    // @@Identity gives the last identity value created in this session. It must
                    // therefore run on the same open connection, straight after the insert, for
                    // compteur to receive the new row's key.
                    s = "Select @@Identity";
                    cmd.CommandText = s;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                // If the insert fails, compteur keeps its earlier value. Callers can find out
                // about the failure only by checking error.
                error = ex.Message;
                AjouteDebugSQL(" CCFUniteNotable4AddSQL: error:" + error);
                return;
            }
            finally
            {
                // This cleanup runs on every exit path, including the early return for an empty
                // name, so no connection is left open.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the newest timestamp in CCF. The rows are sorted by dt descending, and the
        /// second column of the first row is taken. If the table is empty or the query fails, the
        /// fixed default built on the next line is returned.
        /// </summary>
        public DateTime CCFgetModifiedTimeSQL()
        {
            // This default is the result whenever no row is read or an exception is caught.
            DateTime dt = new DateTime(1900, 01, 01);
            
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                  
                    SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT * FROM CCF ORDER BY CCF.dt DESC;");
                    command.Connection = myConnection;

                    SqlDataReader myReader = command.ExecuteReader();
                    if (myReader.Read()){
                        // The value is read by position (index 1), not by name. Reordering the CCF
                        // columns would change what this method returns.
                        dt = myReader.GetDateTime(1);    
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return dt;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("CCFgetModifiedTimeSQL: error=" + error);
                return dt;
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
        }
        /// <summary>
        /// Keeps CCF down to one timestamp row in practice. If the table is empty, it inserts a row
        /// stamped with DateTime.Now. Otherwise it updates the newest row, found by compteur, to
        /// DateTime.Now. Callers then read the value back with CCFgetModifiedTimeSQL.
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
                    // b_add stays true only when the SELECT returns no row. This choice decides
                    // between the insert and the update below.
                    bool b_add = true;
                    int compteur=0;
                    SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT * FROM CCF ORDER BY CCF.dt DESC;");
                    command.Connection = myConnection;

                    SqlDataReader myReader = command.ExecuteReader();
                    if (myReader.Read())
                    {
                        b_add = false;
                        // Column 0 is taken as the row key. If it is DBNull, compteur stays 0, and
                        // the update below then targets compteur 0.
                        if (!myReader.IsDBNull(0)) compteur = myReader.GetInt32(0);
                    }
                    // The reader must be closed before another command runs on this connection.
                    // ADO.NET refuses a second command while a data reader is open on the same
                    // connection, unless multiple active result sets are enabled.
                    myReader.Close();
                    myReader.Dispose();
                    if (b_add)
                    {
                        String s = "INSERT INTO CCF([dt]) VALUES (";
                        s += "@dt);";
                        System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                        cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Connection = myConnection;

                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        String s = "UPDATE CCF SET CCF.[dt]=@dt";
                        // The key is spliced into the SQL text as a number. For example, compteur
                        // 12 produces "WHERE ((CCF.compteur)=12);".
                        s += " WHERE ((CCF.compteur)="+compteur.ToString()+");";
                        System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                        cmd.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        cmd.Connection = myConnection;

                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" CCFsetModifiedTimeSQL: error:" + error);
                return;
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
        }

        /// <summary>
        /// Returns sites from GCMSites. An id of 0 means every site, sorted by Name. Any other id
        /// means the single site whose compteur equals it, which gives a list of zero or one
        /// element. On failure, the rows collected so far are returned.
        /// </summary>
        public List<GCMSite> getGCMSitesSQL(int id)
        {
            List<GCMSite> ccfUniteNotables = new List<GCMSite>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand command;
                    // 0 works as the "all sites" selector, so a real site with compteur 0 could
                    // not be fetched alone through this method.
                    if(id==0){
                    command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSites ORDER BY GCMSites.Name;");
                    command.Connection = myConnection;
                    }
                    else{
                    command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));");
                    command.Connection = myConnection;
                    }
                    SqlDataReader myReader = command.ExecuteReader();
                    while (myReader.Read())
                    {
                       // Columns 0 to 9 fill the GCMSite fields in table order. A DBNull column
                       // leaves that field at whatever the GCMSite constructor sets.
                       GCMSite user = new GCMSite();
                       if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                       if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);

                       if (!myReader.IsDBNull(2)) user.Centre = myReader.GetString(2);

                       if (!myReader.IsDBNull(3)) user.Designation = myReader.GetString(3);
                       if (!myReader.IsDBNull(4)) user.Centre1 = myReader.GetString(4);

                       if (!myReader.IsDBNull(5)) user.fermetures = myReader.GetString(5);
                       if (!myReader.IsDBNull(6)) user.jour = myReader.GetString(6);

                       if (!myReader.IsDBNull(7)) user.specialite = myReader.GetString(7);
                       if (!myReader.IsDBNull(8)) user.horaire = myReader.GetString(8);

                       if (!myReader.IsDBNull(9)) user.telephone = myReader.GetString(9);
                        ccfUniteNotables.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return ccfUniteNotables;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
                return ccfUniteNotables;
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
        }

        /// <summary>
        /// Fetches one site by compteur using a connection the caller has already opened, and
        /// leaves that connection open for the caller to close. Returns null when no row matches.
        /// If several rows match, the loop overwrites user and the last row wins. The caller must
        /// have no other reader open on this connection.
        /// </summary>
        public GCMSite getGCMSitesOnlyOneSQL(SqlConnection myConnection,int id)
        {
          GCMSite user=null;
            try
            {

                    SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));");
                    command.Connection = myConnection;
                    
                    SqlDataReader myReader = command.ExecuteReader();
                    while (myReader.Read())
                    {
                        user = new GCMSite();
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);

                        if (!myReader.IsDBNull(2)) user.Centre = myReader.GetString(2);

                        if (!myReader.IsDBNull(3)) user.Designation = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) user.Centre1 = myReader.GetString(4);

                        if (!myReader.IsDBNull(5)) user.fermetures = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) user.jour = myReader.GetString(6);

                        if (!myReader.IsDBNull(7)) user.specialite = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) user.horaire = myReader.GetString(8);

                        if (!myReader.IsDBNull(9)) user.telephone = myReader.GetString(9);
                    }
                    myReader.Close();
                    myReader.Dispose();
                // Because exceptions are caught here, a failed lookup looks the same as a missing
                // site (null) to callers such as getGCMSites1SQL. The only difference is the error
                // field.
                return user;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getCCFUniteNotablesSQL: error=" + error);
                return user;
            }
        }

        /// <summary>
        /// Returns the sites linked to user id through GCMSiteUsers. It first collects column 1 of
        /// each link row where idUser equals id, then loads each of those sites one by one on the
        /// same connection. Links whose site no longer exists are silently dropped.
        /// </summary>
        public List<GCMSite> getGCMSites1SQL(int id)
        {
            List<GCMSite> ccfUniteNotables = new List<GCMSite>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    List<int> nums = new List<int>();

                    SqlCommand command;
                    command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idUser)=" + id.ToString() + "));");
                    command.Connection = myConnection;

                    SqlDataReader myReader = command.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Column 1 is the same position that getGCMSiteUsersSQL reads as idSite.
                        // So nums holds site keys, with duplicates kept if the same link appears
                        // twice.
                        if (!myReader.IsDBNull(1)) 
                        {
                            int j = myReader.GetInt32(1);
                            nums.Add(j);
                        }
                    }
                    // The reader is closed before the loop so that the same connection can run the
                    // per-site queries in getGCMSitesOnlyOneSQL.
                    myReader.Close();
                    myReader.Dispose();
                    if (nums.Count > 0)
                    {
                        // This makes one query per link. For example, links to sites 3 and 7 give
                        // two SELECTs and at most two list entries, in link-row order rather than
                        // by name.
                        for (int i = 0; i < nums.Count; i++)
                        {
                            GCMSite user= getGCMSitesOnlyOneSQL(myConnection, nums[i]);
                            if (user != null) ccfUniteNotables.Add(user);
                        }                    
                    }
                }
                return ccfUniteNotables;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getGCMSiteUsersSQL: error=" + error);
                return ccfUniteNotables;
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
        }

        /// <summary>
        /// Overwrites all nine text columns of the GCMSites row whose compteur equals
        /// user.compteur. If no row has that key, the UPDATE affects nothing and no error is
        /// reported.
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
                   
                    
                    
                    
                    String s = "UPDATE GCMSites SET GCMSites.[Name]=@Name";
                    s = s + ",GCMSites.[Centre]=@Centre";
                    s = s + ",GCMSites.[Designation]=@Designation";
                    s = s + ",GCMSites.[Centre1]=@Centre1";
                    s = s + ",GCMSites.[fermetures]=@fermetures";
                    s = s + ",GCMSites.[jour]=@jour";
                    s = s + ",GCMSites.[specialite]=@specialite";
                    s = s + ",GCMSites.[horaire]=@horaire";
                    s = s + ",GCMSites.[telephone]=@telephone";
                    // The key is spliced into the SQL text as an integer, while every field value
                    // goes through a parameter.
                    s += " WHERE ((GCMSites.compteur)=" + user.compteur.ToString() + ");";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    // Name, Centre and Designation are not replaced with "" like the fields below.
                    // The behaviour for a null in these three depends on SqlParameter, not on this
                    // code.
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre;
                    cmd.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = user.Designation;


                    // These six fields are set to "" on the caller's own object before being sent.
                    // So after the call, the GCMSite passed in holds "" where it held null, and
                    // the database receives empty strings rather than NULL.
                    if (user.Centre1 == null) user.Centre1 = "";
                    if (user.fermetures == null) user.fermetures = "";
                    if (user.jour == null) user.jour = "";
                    if (user.horaire == null) user.horaire = "";
                    if (user.specialite == null) user.specialite = "";
                    if (user.telephone == null) user.telephone = "";
                   
                    cmd.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre1;
                    // fermetures and horaire get size 4000 while the other text fields get 255.
                    // Keep these sizes matched to the table column widths.
                    cmd.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, 4000).Value = user.fermetures;
                    cmd.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, 255).Value = user.jour;
                    cmd.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar, 4000).Value = user.horaire;
                    cmd.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = user.specialite;
                    cmd.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = user.telephone;
                   

                    cmd.Connection = myConnection;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("GCMSiteUpdateSQL: error:" + error);
                return;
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
        }
        /// <summary>
        /// Removes every row from GCMSites in one statement. Links in GCMSiteUsers are not touched
        /// by this method.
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
                    String s = "DELETE FROM GCMSites;";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteDeleteAllSQL: error:" + error);
                return;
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
        }
        /// <summary>
        /// Deletes the GCMSites row whose compteur equals id. A missing id simply deletes nothing.
        /// Links in GCMSiteUsers that point to the site are left in place, and getGCMSites1SQL
        /// skips them later.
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
                    String s = "DELETE FROM GCMSites WHERE (((GCMSites.compteur)=" + id.ToString() + "));";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteDeleteSQ: error:" + error);
                return;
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
        }
        /// <summary>
        /// Inserts a new site and then writes its generated key into user.compteur, so the caller
        /// can use the object for later updates or deletes. A name of exactly "" skips the insert,
        /// and compteur is then left unchanged.
        /// </summary>
        public void GCMSiteAddSQL(GCMSite user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (user.Name == "") return;
                    String s = "INSERT INTO GCMSites([Name],[Centre],[Designation],[Centre1],[fermetures],[jour],[specialite],[horaire],[telephone]) VALUES (";
                    s += "@Name,";
                    s += "@Centre,";
                    s += "@Designation,";
                    s += "@Centre1,";
                    s += "@fermetures,";
                    s += "@jour,";
                    s += "@specialite,";
                    s += "@horaire,";
                    s += "@telephone);";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                    cmd.Parameters.Add("@Centre", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre;
                    cmd.Parameters.Add("@Designation", System.Data.SqlDbType.NVarChar, 255).Value = user.Designation;

                    // As in GCMSiteUpdateSQL, null optional fields are set to "" on the caller's
                    // object, so inserted rows hold empty strings rather than NULL for these six
                    // columns.
                    if (user.Centre1 == null) user.Centre1 = "";
                    if (user.fermetures == null) user.fermetures = "";
                    if (user.jour == null) user.jour = "";
                    if (user.horaire == null) user.horaire = "";
                    if (user.specialite == null) user.specialite = "";
                    if (user.telephone == null) user.telephone = "";

                    cmd.Parameters.Add("@Centre1", System.Data.SqlDbType.NVarChar, 255).Value = user.Centre1;
                    cmd.Parameters.Add("@fermetures", System.Data.SqlDbType.NVarChar, 4000).Value = user.fermetures;
                    cmd.Parameters.Add("@jour", System.Data.SqlDbType.NVarChar, 255).Value = user.jour;
                    cmd.Parameters.Add("@horaire", System.Data.SqlDbType.NVarChar, 4000).Value = user.horaire;
                    cmd.Parameters.Add("@specialite", System.Data.SqlDbType.NVarChar, 255).Value = user.specialite;
                    cmd.Parameters.Add("@telephone", System.Data.SqlDbType.NVarChar, 255).Value = user.telephone;

                    cmd.Connection = myConnection;

                    cmd.ExecuteNonQuery();
                    // The identity query reuses the same command and open connection. The new key
                    // is therefore read in the same session as the insert that produced it.
                    s = "Select @@Identity";
                    cmd.CommandText = s;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteAddSQL: error:" + error);
                return;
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
        }

        /// <summary>
        /// Returns link rows from GCMSiteUsers. With id 0, it returns all links of site idSite.
        /// With any other id, it returns the one link whose compteur equals id, and idSite is then
        /// ignored.
        /// </summary>
        public List<GCMSiteUser> getGCMSiteUsersSQL(int idSite,int id)
        {
            List<GCMSiteUser> ccfUniteNotables = new List<GCMSiteUser>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand command;
                    if (id == 0)
                    {
                        command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idSite)=" + idSite.ToString() + "));");
                        command.Connection = myConnection;
                    }
                    else
                    {
                        command = new System.Data.SqlClient.SqlCommand("SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=" + id.ToString() + "));");
                        command.Connection = myConnection;
                    }
                    SqlDataReader myReader = command.ExecuteReader();
                    while (myReader.Read())
                    {
                        GCMSiteUser user = new GCMSiteUser();
                        // Columns 0, 1 and 2 map by position to compteur, idSite and idUser. A
                        // DBNull in one of them leaves the default value of that field.
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.idSite = myReader.GetInt32(1);

                        if (!myReader.IsDBNull(2)) user.idUser = myReader.GetInt32(2);

                        ccfUniteNotables.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return ccfUniteNotables;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getGCMSiteUsersSQL: error=" + error);
                return ccfUniteNotables;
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
        }

        /// <summary>
        /// Rewrites idSite and idUser of the link row whose compteur equals user.compteur. The
        /// values are spliced into the SQL text rather than passed as parameters.
        /// </summary>
        public void GCMSiteUserUpdateSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The integers are written inside quotes. For example, idSite 4 and idUser 9
                    // give "[idSite]='4',GCMSiteUsers.[idUser]='9'", so the server must convert
                    // the quoted text to the column type.
                    String s = "UPDATE GCMSiteUsers SET GCMSiteUsers.[idSite]='" + user.idSite.ToString() + "'";
                    s = s + ",GCMSiteUsers.[idUser]='" + user.idUser.ToString() + "'";
                    
                    s += " WHERE ((GCMSiteUsers.compteur)=" + user.compteur.ToString() + ");";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("GCMSiteUserUpdateSQL: error:" + error);
                return;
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
        }
        /// <summary>
        /// Removes every user-to-site link in one statement. The sites themselves are kept.
        /// </summary>
        public void GCMSiteUserDeleteAllSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String s = "DELETE FROM GCMSiteUsers;";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteUserDeleteAllSQL: error:" + error);
                return;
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
        }
        /// <summary>
        /// Deletes a single link row by its own key, compteur. Neither the site nor the user it
        /// referred to is changed.
        /// </summary>
        public void GCMSiteUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String s = "DELETE FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=" + id.ToString() + "));";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                  
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteUserDeleteSQ: error:" + error);
                return;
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
        }
        /// <summary>
        /// Inserts a link between user.idSite and user.idUser, then stores the new link's key in
        /// user.compteur. No check is made that either id exists, or that the same pair is not
        /// already linked.
        /// </summary>
        public void GCMSiteUserAddSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                   
                    String s = "INSERT INTO GCMSiteUsers([idSite],[idUser]) VALUES (";
                    // The values are spliced in quoted, in the same way as in
                    // GCMSiteUserUpdateSQL. For example, idSite 4 and idUser 9 give "VALUES
                    // ('4','9');".
                    s = s + "'" + user.idSite.ToString() + "',";
                    s = s + "'" + user.idUser.ToString() + "');";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(s);
                    
                    
                    cmd.Connection = myConnection;

                    cmd.ExecuteNonQuery();
                    // The identity is read on the same connection straight after the insert, so
                    // compteur receives this insert's key. If the insert fails, the catch runs
                    // instead and compteur keeps its old value.
                    s = "Select @@Identity";
                    cmd.CommandText = s;
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(" GCMSiteUserAddSQL: error:" + error);
                return;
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
        }
    }
}
