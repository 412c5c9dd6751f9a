/*
 * Reads and writes four SQL Server tables (GCMSites, GCMSiteUsers, capteurs and IPX800), copying
 * each row into an object of the matching class and each object back into a row. Every method that
 * takes no connection opens its own SqlConnection and closes and disposes it in finally. Those
 * methods use myConnectionStringRead for SELECTs and myConnectionString for writes. The overloads
 * that take a SqlConnection expect it already open and leave it open, so a caller can run several
 * of them on one connection. Each method catches any exception from its work, stores the message
 * in the shared error field, logs it through AjouteDebugSQL and returns its default, empty or
 * partial result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one GCMSites row from user and, on success, writes the new row's identity into
        /// user.compteur so the caller can address the row at once. Null text fields are stored as
        /// empty strings. For Centre1 through telephone, the nulls are also replaced on the
        /// caller's object itself.
        /// </summary>
        public void GCMSiteAddSQL(GCMSite user)
        {
            // Declared outside the try so that the finally block can close and dispose whatever
            // was created, even when Open or a later step throws.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // This check runs after Open, so an empty Name still opens a connection, which
                    // finally then closes. Only an exact empty string stops here. A null Name
                    // passes this test and is inserted as an empty string by the ?? on the @Name
                    // parameter.
                    if (user.Name == "") return;
                    // The column list and the VALUES list are built in the same order. Each @
                    // placeholder is bound by name below, so the order of the Parameters.Add calls
                    // does not have to match them.
                    string sqlquery = "INSERT INTO GCMSites([Name],[Centre],[Designation],[Centre1],[fermetures],[jour],[specialite],[horaire],[telephone]) VALUES (";
                    sqlquery += "@Name,";
                    sqlquery += "@Centre,";
                    sqlquery += "@Designation,";
                    sqlquery += "@Centre1,";
                    sqlquery += "@fermetures,";
                    sqlquery += "@jour,";
                    sqlquery += "@specialite,";
                    sqlquery += "@horaire,";
                    sqlquery += "@telephone);";
                    SqlCommand cmd = new SqlCommand(sqlquery);
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = user.Name ?? ""; ;
                    cmd.Parameters.Add("@Centre", SqlDbType.NVarChar, 255).Value = user.Centre ?? "";
                    cmd.Parameters.Add("@Designation", SqlDbType.NVarChar, 255).Value = user.Designation ?? "";
                    // These assignments change the caller's GCMSite, so afterwards its null text
                    // fields read as empty strings even if the insert then fails. Because of them,
                    // the ?? on the following parameters never takes effect for these six fields.
                    if (user.Centre1 == null) user.Centre1 = "";
                    if (user.fermetures == null) user.fermetures = "";
                    if (user.jour == null) user.jour = "";
                    if (user.horaire == null) user.horaire = "";
                    if (user.specialite == null) user.specialite = "";
                    if (user.telephone == null) user.telephone = "";

                    cmd.Parameters.Add("@Centre1", SqlDbType.NVarChar, 255).Value = user.Centre1 ?? "";
                    // A size of -1 declares the parameter as NVARCHAR(max), so fermetures and,
                    // below, horaire are sent without the 255-character length used for the other
                    // text parameters.
                    cmd.Parameters.Add("@fermetures", SqlDbType.NVarChar, -1).Value = user.fermetures ?? "";
                    // jour is text (GCMSites.jour is NVARCHAR(255)), sent as the update sends it.
                    cmd.Parameters.Add("@jour", SqlDbType.NVarChar, 255).Value = user.jour ?? "";
                    cmd.Parameters.Add("@horaire", SqlDbType.NVarChar, -1).Value = user.horaire ?? "";
                    cmd.Parameters.Add("@specialite", SqlDbType.NVarChar, 255).Value = user.specialite ?? "";
                    cmd.Parameters.Add("@telephone", SqlDbType.NVarChar, 255).Value = user.telephone ?? "";
                    
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    // The same command, still on the same open connection, is reused to read
                    // @@Identity, which gives the last identity value generated in this session.
                    // The INSERT just ran on this connection, so the value comes from it. The
                    // parameters stay attached but are not referenced by this text.
                    sqlquery = "Select @@Identity";
                    cmd.CommandText = sqlquery;
                    // Convert.ToInt32 turns the numeric value that @@Identity returns into an int.
                    // For example, a new row numbered 42 sets user.compteur to 42. If the insert
                    // threw, this line is not reached and compteur keeps its old value.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // error is instance state shared by every method here. It holds the latest failure
                // message, and none of these methods clears it on success, so a caller that checks
                // it should do so right after the call.
                this.error = e.Message;
                AjouteDebugSQL(" GCMSiteAddSQL: error:" + this.error);
            }
            finally
            {
                // State is checked because Open may have failed, leaving a closed connection that
                // only needs Dispose.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns GCMSiteUsers rows as GCMSiteUser objects, with the filter chosen by id. With id
        /// 0 it returns every link of site idSite; otherwise it returns only the row whose compteur
        /// equals id, and idSite is ignored. For example, (5, 0) lists all links of site 5, while
        /// (5, 12) returns row 12 whatever its site, or an empty list if no such row exists.
        /// </summary>
        public List<GCMSiteUser> getGCMSiteUsersSQL(int idSite, int id)
        {
            List<GCMSiteUser> results = new List<GCMSiteUser>();
            SqlConnection myConnection = null;
            try
            {
                // Reads go through the separate read connection string; every write in this file
                // uses myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand;
                    SqlCommand myCommand;
                    if (id == 0)
                    {
                        strCommand = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.idSite)=@idSite));";
                        myCommand = new SqlCommand(strCommand);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@idSite", SqlDbType.Int).Value = idSite;
                    }
                    else
                    {
                        strCommand = "SELECT * FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=@id));";
                        myCommand = new SqlCommand(strCommand);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    SqlDataReader rdr = myCommand.ExecuteReader();
                    while (rdr.Read())
                    {
                        GCMSiteUser user = new GCMSiteUser();
                        // Columns are read by position from SELECT *, so the table's column order
                        // must be compteur, idSite, idUser, and reordering columns shifts these
                        // ordinals. A NULL column leaves the field at whatever GCMSiteUser's
                        // constructor set.
                        if (!rdr.IsDBNull(0)) user.compteur = rdr.GetInt32(0);
                        if (!rdr.IsDBNull(1)) user.idSite = rdr.GetInt32(1);
                        if (!rdr.IsDBNull(2)) user.idUser = rdr.GetInt32(2);
                        results.Add(user);
                    }
                    // Closing the reader frees the connection. The command is disposed here, and
                    // the connection is closed and disposed in finally.
                    rdr.Close();
                    rdr.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // On failure the returned list holds whatever rows were read before the exception,
                // possibly none. An empty list therefore does not by itself mean the site has no
                // users.
                this.error = e.Message;
                AjouteDebugSQL("getGCMSiteUsersSQL: error=" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return results;
        }
        /// <summary>
        /// Overwrites idSite and idUser of the row identified by user.compteur. If no row has that
        /// compteur, the UPDATE affects nothing and no error is recorded, because the row count
        /// from ExecuteNonQuery is not examined.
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
                    string sqlquery = "UPDATE GCMSiteUsers SET GCMSiteUsers.[idSite]=@idSite,GCMSiteUsers.[idUser]=@idUser WHERE ((GCMSiteUsers.compteur)=@compteur);";
                    SqlCommand cmd = new SqlCommand(sqlquery);
                    cmd.Connection = myConnection;

                    cmd.Parameters.Add("@idSite", SqlDbType.Int).Value = user.idSite;
                    cmd.Parameters.Add("@idUser", SqlDbType.Int).Value = user.idUser;
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("GCMSiteUserUpdateSQL: error:" + this.error);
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
        /// Removes every row of GCMSiteUsers, for all sites at once, with no filter.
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
                    string sqlquery = "DELETE FROM GCMSiteUsers;";
                    SqlCommand cmd = new SqlCommand(sqlquery);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL(" GCMSiteUserDeleteAllSQL: error:" + this.error);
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
        /// Deletes the single link whose compteur equals id. An unknown id deletes nothing and is
        /// not reported.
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
                    string sqlquery = "DELETE FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(sqlquery);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL(" GCMSiteUserDeleteSQ: error:" + this.error);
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
        public void GCMSiteUserAddSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlquery = "INSERT INTO GCMSiteUsers([idSite],[idUser]) VALUES (@idSite,@idUser);";
                    SqlCommand cmd = new SqlCommand(sqlquery);
                    cmd.Parameters.Add("@idSite", SqlDbType.Int).Value = user.idSite;
                    cmd.Parameters.Add("@idUser", SqlDbType.Int).Value = user.idUser;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    sqlquery = "Select @@Identity";
                    cmd.CommandText = sqlquery;
                    // For example, if the insert created link 17, user.compteur becomes 17, and
                    // the idSite and idUser values passed in stay unchanged.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL(" GCMSiteUserAddSQL: error:" + this.error);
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
        /// Loads sensors from the capteurs table. With mode 0, site is a building id matched
        /// against batID, and rows come back sorted by name. With any other mode, site is matched
        /// against the sensor's own compteur. For example, getCapteursSQL(3, 0) lists the sensors
        /// whose batID is 3, while getCapteursSQL(3, 1) looks up the sensor with key 3.
        /// </summary>
        public List<capteur> getCapteursSQL(int site, int mode)
        {
            List<capteur> results = new List<capteur>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand;
                    if (mode == 0) strCommand = "SELECT * FROM capteurs WHERE ((capteurs.batID)=@site) ORDER BY capteurs.name;";
                    else strCommand = "SELECT * FROM capteurs WHERE ((capteurs.compteur)=@site);";
                    SqlCommand myCommand = new SqlCommand(strCommand);
                    myCommand.Connection = myConnection;
                    // One parameter named @site serves both query texts, even though in the second
                    // text it holds a sensor key.
                    myCommand.Parameters.Add("@site", SqlDbType.Int).Value = site;
                    SqlDataReader rdr = myCommand.ExecuteReader();
                    while (rdr.Read())
                    {
                        capteur user = new capteur();

                        // Ordinals 0 to 18 follow the capteurs column order: key, IEEE, name,
                        // batID, roomID, bat, batDate, occupancy, occupancyDate, lastMessage,
                        // Param1 to Param5, flags, ctype, ipx800ID, ipx800Port. Column 0 is stored
                        // as id, although the SQL calls it compteur. A schema change that shifts
                        // these columns makes the typed Get calls throw or fill the wrong field.
                        if (!rdr.IsDBNull(0)) user.id = rdr.GetInt32(0);
                        if (!rdr.IsDBNull(1)) user.IEEE = rdr.GetString(1);
                        if (!rdr.IsDBNull(2)) user.name = rdr.GetString(2);
                        if (!rdr.IsDBNull(3)) user.batID = rdr.GetInt32(3);
                        if (!rdr.IsDBNull(4)) user.roomID = rdr.GetInt32(4);
                        if (!rdr.IsDBNull(5)) user.bat = rdr.GetInt32(5);
                        if (!rdr.IsDBNull(6)) user.batDate = rdr.GetDateTime(6);
                        if (!rdr.IsDBNull(7)) user.occupancy = rdr.GetInt32(7);
                        if (!rdr.IsDBNull(8)) user.occupancyDate = rdr.GetDateTime(8);
                        if (!rdr.IsDBNull(9)) user.lastMessage = rdr.GetDateTime(9);
                        if (!rdr.IsDBNull(10)) user.Param1 = rdr.GetString(10);
                        if (!rdr.IsDBNull(11)) user.Param2 = rdr.GetString(11);
                        if (!rdr.IsDBNull(12)) user.Param3 = rdr.GetString(12);
                        if (!rdr.IsDBNull(13)) user.Param4 = rdr.GetString(13);
                        if (!rdr.IsDBNull(14)) user.Param5 = rdr.GetString(14);
                        if (!rdr.IsDBNull(15)) user.Flags = rdr.GetInt32(15);
                        if (!rdr.IsDBNull(16)) user.ctype = rdr.GetInt32(16);
                        if (!rdr.IsDBNull(17)) user.ipx800ID = rdr.GetInt32(17);
                        if (!rdr.IsDBNull(18)) user.ipx800Port = rdr.GetInt32(18);
                        results.Add(user);
                    }
                    rdr.Close();
                    rdr.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // As in the other readers, the rows read before the failure are still returned.
                this.error = e.Message;
                AjouteDebugSQL("getcapteursSQL: error=" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return results;
        }
        /// <summary>
        /// Opens a write connection only to run the overload below that takes it. That overload
        /// catches its own exceptions, so this catch sees failures such as opening the connection.
        /// A failed update is logged under the inner method's label.
        /// </summary>
        public void capteurUpdateSQL(capteur user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    capteurUpdateSQL(myConnection, user);


                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurUpdateSQL: error:" + this.error);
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
        /// Writes the editable sensor fields back to the row whose compteur equals user.id. bat,
        /// batDate, occupancy, occupancyDate and lastMessage are not in the SET list, so this
        /// update leaves them as stored; gereCapteurCommande writes the first four. The caller owns
        /// myConnection: it must be open, and this method leaves it open.
        /// </summary>
        public void capteurUpdateSQL(SqlConnection myConnection, capteur user)
        {
            try
            {

                string sqlquery = "UPDATE capteurs SET capteurs.[IEEE]=@IEEE,capteurs.[name]=@name,capteurs.[batID]=@batID,capteurs.[roomID]=@roomID,capteurs.[Param1]=@Param1,capteurs.[Param2]=@Param2,capteurs.[Param3]=@Param3,capteurs.[Param4]=@Param4,capteurs.[Param5]=@Param5,capteurs.[flags]=@flags,capteurs.[ctype]=@ctype,capteurs.[ipx800ID]=@ipx800ID,capteurs.[ipx800Port]=@ipx800Port WHERE ((capteurs.compteur)=@id);";
                // The logged text is the statement with its @ placeholders, not the values bound
                // to them.
                AjouteDebugSQL("capteurUpdateCE:"+ sqlquery);
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Parameters.Add("@IEEE", SqlDbType.NVarChar, 255).Value = user.IEEE ?? "";
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                cmd.Parameters.Add("@batID", SqlDbType.Int).Value = user.batID;
                cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = user.roomID;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                cmd.Parameters.Add("@flags", SqlDbType.Int).Value = user.Flags;
                cmd.Parameters.Add("@ctype", SqlDbType.Int).Value = user.ctype;
                cmd.Parameters.Add("@ipx800ID", SqlDbType.Int).Value = user.ipx800ID;
                cmd.Parameters.Add("@ipx800Port", SqlDbType.Int).Value = user.ipx800Port;
                // @id is bound from user.id, the key that getCapteursSQL reads from column 0 or
                // that capteurAddSQL sets after an insert. The object should come from one of
                // those for the update to reach its row.
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();

            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurUpdateCE error:" + this.error);
            }
        }
        /// <summary>
        /// Deletes one sensor by key on the caller's open connection and leaves the connection open
        /// for further calls.
        /// </summary>
        public void capteurDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {

                string sqlquery = "DELETE FROM capteurs WHERE (((capteurs.compteur)=@id));";
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();

            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /// <summary>
        /// Despite the name id, this deletes every sensor whose batID equals it. For example, id 7
        /// removes all sensors of building 7 in one statement.
        /// </summary>
        public void capteurDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string sqlquery = "DELETE FROM capteurs WHERE (((capteurs.batID)=@id));";
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurDeleteAllSQL error:" + e.Message);
            }
        }
        /// <summary>
        /// Opens a write connection, runs the insert overload below and returns its result. That is
        /// the new sensor's key, or 0 when the insert was skipped or failed, or when the connection
        /// could not be opened.
        /// </summary>
        public int capteurAddSQL(capteur user)
        {
            int result = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    result= capteurAddSQL(myConnection,user);
                    
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurUpdateSQL: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Inserts one sensor and returns its generated key, which is also stored in user.id. bat,
        /// occupancy and the date columns are not in the column list, so the new row gets whatever
        /// the table supplies for them.
        /// </summary>
        public int capteurAddSQL(SqlConnection myConnection, capteur user)
        {
            try
            {
                // The insert is skipped, returning 0, only when both IEEE and name are exactly
                // empty. A sensor with either one set, or with either one null, is inserted, and
                // nulls become empty strings.
                if ((user.IEEE == "") && (user.name == "")) return 0;
                string sqlquery = "INSERT INTO capteurs([IEEE],[name],[batID],[roomID],[flags],[ctype],[ipx800ID],[ipx800Port],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@IEEE,@name,@batID,@roomID,@flags,@ctype,@ipx800ID,@ipx800Port,@Param1,@Param2,@Param3,@Param4,@Param5);";
                AjouteDebugSQL("capteurAddSql:"+sqlquery);
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Parameters.Add("@IEEE", SqlDbType.NVarChar, 255).Value = user.IEEE ?? "";
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                cmd.Parameters.Add("@batID", SqlDbType.Int).Value = user.batID;
                cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = user.roomID;
                cmd.Parameters.Add("@flags", SqlDbType.Int).Value = user.Flags;
                cmd.Parameters.Add("@ctype", SqlDbType.Int).Value = user.ctype;
                cmd.Parameters.Add("@ipx800ID", SqlDbType.Int).Value = user.ipx800ID;
                cmd.Parameters.Add("@ipx800Port", SqlDbType.Int).Value = user.ipx800Port;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();

                // Reusing cmd keeps the identity query on the connection that just ran the INSERT.
                // For example, a new row numbered 58 makes the method return 58.
                sqlquery = "Select @@Identity";
                cmd.CommandText = sqlquery;
                user.id = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();
                return user.id;
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("capteurAddSql: error:" + this.error);
                
            }
            // Reached only after a caught exception. The skipped insert above also returns 0, but
            // only a failure updates error.
            return 0;
        }

        /// <summary>
        /// Applies one status change to sensor idCapteur, chosen by numCom. numParam is the new
        /// integer value for codes 1 to 3, dt is the timestamp for codes 2 and 3, and Param1 is the
        /// new text for code 4. Any other numCom opens and closes the connection without running a
        /// statement.
        /// </summary>
        public void gereCapteurCommande(int idCapteur, int numCom, int numParam, DateTime dt, string Param1)
        // numcom=1 : modification type
        // numcom=2 : modification bat
        // numcom=3 : modification occupancy
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sqlquery;
                    SqlCommand cmd;
                    switch (numCom)
                    {
                        case 1:
                            sqlquery = "UPDATE capteurs SET capteurs.[ctype]=@numParam WHERE ((capteurs.compteur)=@idCapteur);";
                            cmd = new SqlCommand(sqlquery);
                            cmd.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                            cmd.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                            break;
                        case 2:
                            sqlquery = "UPDATE capteurs SET capteurs.[bat]=@numParam,capteurs.[batDate]=@batDate WHERE ((capteurs.compteur)=@idCapteur);";
                            cmd = new SqlCommand(sqlquery);
                            cmd.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                            cmd.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            // SqlDbType.DateTime accepts only years from 1753 on, so a default
                            // DateTime in dt makes the update throw. The failure is then recorded
                            // only in error.
                            cmd.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                            break;
                        case 3:
                            // An occupancy change also sets batDate to dt, so afterwards batDate
                            // equals occupancyDate. Case 2 sets batDate but leaves occupancyDate
                            // as stored.
                            sqlquery = "UPDATE capteurs SET capteurs.[occupancy]=@numParam,capteurs.[occupancyDate]=@occupancyDate,capteurs.[batDate]=@batDate WHERE ((capteurs.compteur)=@idCapteur);";
                            cmd = new SqlCommand(sqlquery);
                            cmd.Parameters.Add("@numParam", SqlDbType.Int).Value = numParam;
                            cmd.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            cmd.Parameters.Add("@occupancyDate", SqlDbType.DateTime).Value = dt;
                            cmd.Parameters.Add("@batDate", SqlDbType.DateTime).Value = dt;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                            // Only this case logs on success, giving the sensor id and the new
                            // value, for example id=12 occupancy=1.
                            AjouteDebugSQL("gereCapteurCommande: id=" + idCapteur.ToString() + " occupancy="+numParam.ToString());
                            break;
                        case 4:
                            // Case 4 replaces Param1 only. A null Param1 is stored as an empty
                            // string, and numParam and dt are ignored.
                            sqlquery = "UPDATE capteurs SET capteurs.[Param1]=@param1 WHERE ((capteurs.compteur)=@idCapteur);";
                            cmd = new SqlCommand(sqlquery);
                            cmd.Parameters.Add("@param1", SqlDbType.NVarChar, -1).Value = Param1 ?? "";
                            cmd.Parameters.Add("@idCapteur", SqlDbType.Int).Value = idCapteur;
                            cmd.Connection = myConnection;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("gereCapteurCommande: error:" + this.error);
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
        /// Same pattern as getCapteursSQL, applied to IPX800 units. Mode 0 lists a building's units
        /// by batimentId, sorted by name; any other mode fetches the unit whose compteur equals
        /// site.
        /// </summary>
        public List<IPX800> getIPX800SQL(int site, int mode)
        {
            List<IPX800> results = new List<IPX800>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strCommand;
                    if (mode == 0) strCommand = "SELECT * FROM IPX800 WHERE ((IPX800.batimentId)=@site) ORDER BY IPX800.name;";
                    else strCommand = "SELECT * FROM IPX800 WHERE ((IPX800.compteur)=@site);";
                    SqlCommand myCommand = new SqlCommand(strCommand);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@site", SqlDbType.Int).Value = site;
                    SqlDataReader rdr = myCommand.ExecuteReader();
                    while (rdr.Read())
                    {
                        IPX800 user = new IPX800();

                        // Ordinals 0 to 17 map to key, batimentId, name, description, Flags1,
                        // Flags2, Param1 to Param5, state, stateLastModified, output1, output2,
                        // input1, input2 and valsLastModified. As with the sensor reader, this
                        // depends on the table's column order.
                        if (!rdr.IsDBNull(0)) user.id = rdr.GetInt32(0);
                        if (!rdr.IsDBNull(1)) user.batimentId = rdr.GetInt32(1);
                        if (!rdr.IsDBNull(2)) user.name = rdr.GetString(2);
                        if (!rdr.IsDBNull(3)) user.description = rdr.GetString(3);
                        if (!rdr.IsDBNull(4)) user.Flags1 = rdr.GetInt32(4);
                        if (!rdr.IsDBNull(5)) user.Flags2 = rdr.GetInt32(5);
                        if (!rdr.IsDBNull(6)) user.Param1 = rdr.GetString(6);
                        if (!rdr.IsDBNull(7)) user.Param2 = rdr.GetString(7);
                        if (!rdr.IsDBNull(8)) user.Param3 = rdr.GetString(8);
                        if (!rdr.IsDBNull(9)) user.Param4 = rdr.GetString(9);
                        if (!rdr.IsDBNull(10)) user.Param5 = rdr.GetString(10);
                        if (!rdr.IsDBNull(11)) user.state = rdr.GetInt32(11);
                        if (!rdr.IsDBNull(12)) user.stateLastModified = rdr.GetDateTime(12);
                        if (!rdr.IsDBNull(13)) user.output1 = rdr.GetInt32(13);
                        if (!rdr.IsDBNull(14)) user.output2 = rdr.GetInt32(14);
                        if (!rdr.IsDBNull(15)) user.input1 = rdr.GetInt32(15);
                        if (!rdr.IsDBNull(16)) user.input2 = rdr.GetInt32(16);
                        if (!rdr.IsDBNull(17)) user.valsLastModified = rdr.GetDateTime(17);
                        
                        results.Add(user);
                    }
                    rdr.Close();
                    rdr.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("getIPX800SQL: error=" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return results;
        }
        /// <summary>
        /// Opens a write connection and delegates to the overload below, which logs its own
        /// failures; this catch covers failures such as opening the connection.
        /// </summary>
        public void IPX800UpdateSQL(IPX800 user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    IPX800UpdateSQL(myConnection, user);


                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL: error:" + this.error);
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
        /// Updates the configuration columns of the unit whose compteur equals user.id. batimentId
        /// and the state, output, input and timestamp columns are not in the SET list, so this
        /// method cannot move a unit to another building or change its live values.
        /// </summary>
        public void IPX800UpdateSQL(SqlConnection myConnection, IPX800 user)
        {
            try
            {

                string sqlquery = "UPDATE IPX800 SET IPX800.[name]=@name,IPX800.[Description]=@Description,IPX800.[Flags1]=@Flags1,IPX800.[Flags2]=@Flags2,IPX800.[Param1]=@Param1,IPX800.[Param2]=@Param2,IPX800.[Param3]=@Param3,IPX800.[Param4]=@Param4,IPX800.[Param5]=@Param5 WHERE ((IPX800.compteur)=@id);";
                AjouteDebugSQL("IPX800UpdateSQL:" + sqlquery);
                // Param1 is logged before binding, so the debug log shows the text sent for that
                // column. A null logs as nothing and is stored as an empty string.
                AjouteDebugSQL("IPX800UpdateSQL Param1:" + user.Param1);
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description ?? "";
                cmd.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                cmd.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // As with sensors, the key comes from column 0 as read by getIPX800SQL, so the
                // object should come from that reader for the update to reach its row.
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();

            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL error:" + this.error);
            }
        }
        /// <summary>
        /// Deletes one unit by key on the caller's open connection and leaves the connection open.
        /// </summary>
        public void IPX800DeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {

                string sqlquery = "DELETE FROM IPX800 WHERE (((IPX800.compteur)=@id));";
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();

            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("IPX800DeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /// <summary>
        /// Removes all IPX800 units whose batimentId equals id, that is every unit of one building.
        /// capteurDeleteAllSQL does the same for sensors by batID, and this statement names only
        /// the IPX800 table.
        /// </summary>
        public void IPX800DeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string sqlquery = "DELETE FROM IPX800 WHERE (((IPX800.batimentId)=@id));";
                SqlCommand cmd = new SqlCommand(sqlquery);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("IPX800DeleteAllSQL error:" + e.Message);
            }
        }
        /// <summary>
        /// Opens a write connection and returns whatever the IPX800AddSQL overload taking that
        /// connection returns. If opening fails or that call throws, the result stays 0.
        /// </summary>
        public int IPX800AddSQL(IPX800 user)
        {
            int result = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    result = IPX800AddSQL(myConnection, user);

                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                AjouteDebugSQL("IPX800UpdateSQL: error:" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return result;
        }
    }
}
