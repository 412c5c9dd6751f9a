/*
 * Reads and writes SQL Server rows for three tables with ADO.NET commands: GCMSiteUsers links,
 * capteurs nodes and IPX800 units. Each public operation either opens its own connection and
 * closes it in a finally block, or runs on a connection the caller has already opened. The two
 * queries use myConnectionString and myConnectionStringRead respectively? No: the two queries use
 * myConnectionStringRead, and every write uses myConnectionString. For capteurs and IPX800, the
 * self-connecting update and add overloads only open a connection and pass it to the
 * connection-taking overload. Each method catches exceptions from its database work, stores the
 * message in the shared error field and logs it through TVT.AjouteDebug. The caller then gets 0,
 * an empty or partial list, or nothing. Inserts read back the new identity and write it into the
 * passed object, and several methods log elapsed milliseconds when TVT.traceDuration is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // ------------------------------------------------------------------------------------
        /*****  CAPTEURS TABLE ********/
        //[id][IEEE][name][batID][roomID][bat][batDate][occupancy]
        // occupancyDate[lastMessage][Param1][Param2][Param3][Param4] [Param5] [Flags] [ctype] [ipx800ID] [ipx800Port]

        // ------------------------------------------------------------------------------------
        // UPDATE GCMSiteUsers
        public void GCMSiteUserUpdateSQL(GCMSiteUser user)
        {
            // Declared outside the try so the finally block can reach it. It stays null if the
            // constructor throws, and the finally then does nothing.
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never negative
            // even after Environment.TickCount wraps past Int32.MaxValue. The end tick below is
            // masked the same way.
            int startingTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    // Open can throw, for example when the server is unreachable. The exception
                    // goes to the catch below, the state never becomes Open, and the finally only
                    // disposes the object.
                    myConnection.Open();
                    
                    // Overwrites both idSite and idUser of the rows whose compteur equals
                    // user.compteur, with the values inlined as quoted text. Example: idSite 3,
                    // idUser 12 and compteur 40 give UPDATE GCMSiteUsers SET
                    // GCMSiteUsers.[idSite]='3',GCMSiteUsers.[idUser]='12' WHERE
                    // ((GCMSiteUsers.compteur)=40);
                    string sql = "UPDATE GCMSiteUsers SET GCMSiteUsers.["+ "idSite]='" + user.idSite.ToString()+"'";
                    sql += ",GCMSiteUsers.["+ "idUser]='" + user.idUser.ToString() + "'";
                    sql = sql + " WHERE ((GCMSiteUsers.compteur)=" + user.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    // The affected-row count is discarded. A compteur that matches no row
                    // therefore looks the same to the caller as a successful update.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The failure is absorbed here. The message goes into the class's error field and
                // the log, and the method returns normally. None of the methods here ever clear
                // error, so it holds the most recent failure from any of them.
                error = e.Message;
                TVT.AjouteDebug("GCMSiteUserUpdateSQL: error:" + error);
            }
            finally  //incondionnal call of the close
            {
                // Runs after success and failure alike. Close is called only when Open succeeded,
                // and Dispose follows whenever the connection object was created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The check runs after the connection is released, so the measured time includes
            // opening, executing and closing.
            if (TVT.traceDuration)
            {
                // Elapsed milliseconds. Example: a masked start of 5000 and a masked end of 5230
                // give 230. If the masked counter wraps between the two reads, the difference
                // comes out negative.
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("GCMSiteUserUpdateSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }
        }
        // ------------------------------------------------------------------------------------
        // UPDATE GCMSiteUsers
        // DELETE ALL
        public void GCMSiteUserDeleteAllSQL()
        {
            // Same connection lifetime as the update above: created inside the try and released in
            // the finally. This method has no duration trace.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // Removes every row of GCMSiteUsers with no filter. How many rows were removed
                    // is not reported.
                    string sql = "DELETE FROM GCMSiteUsers;";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // Same handling as the update: the message is kept in error and logged, and no
                // exception reaches the caller.
                TVT.AjouteDebug(" GCMSiteUserDeleteAllSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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
        // ------------------------------------------------------------------------------------
        // UPDATE GCMSiteUsers
        // DELETE
        public void GCMSiteUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();

                    // Removes the rows whose compteur equals id. Example: id 7 gives DELETE FROM
                    // GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=7)); An id that matches nothing
                    // deletes nothing and raises no error.
                    string sql = "DELETE FROM GCMSiteUsers WHERE (((GCMSiteUsers.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(" GCMSiteUserDeleteSQ: error:" + error);
            }
            finally  //incondionnal call of the close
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
        // ------------------------------------------------------------------------------------
        // UPDATE GCMSiteUsers
        // ADD
        public void GCMSiteUserAddSQL(GCMSiteUser user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                  myConnection.Open();
                  // Only idSite and idUser are supplied. The compteur key is produced by the
                  // database and read back below.
                  string sql = "INSERT INTO GCMSiteUsers([idSite],[idUser]) VALUES (";
                  sql = sql + "'" + user.idSite.ToString() + "',";
                  sql = sql + "'" + user.idUser.ToString() + "');";
                  SqlCommand myCommand = new SqlCommand(sql);
                  myCommand.Connection = myConnection;
                  myCommand.ExecuteNonQuery();
                  // @@Identity returns the last identity value generated on the current session.
                  // That is why the same open command and connection are reused right after the
                  // insert.
                  sql = "Select @@Identity";
                  myCommand.CommandText = sql;
                  // The new key is written into the caller's user object. If the insert fails,
                  // compteur keeps whatever value it had before the call.
                  user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                  myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(" GCMSiteUserAddSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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


        // ------------------------------------------------------------------------------------
        // QUERY ALL NODES LINKED TO A SITE (OR ONE NODE BY ITS ID)
        // mode : 1 -> site = node id; 0 -> site -> bat ID in Node Database
        public List<capteur> getCapteursSQL(int site, int mode) // mode : 1 -> pas de tri selon la value
        {
            
            // Created before the try. An empty list is returned if Open or the query fails, and a
            // partial list if an error occurs partway through reading rows.
            List<capteur> allNodes = new List<capteur>();
            SqlConnection myConnection = null;
            int startingTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Reads go through the read connection string. Every update, insert and delete in
                // this class uses myConnectionString instead.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection!=null)
                { 
                    myConnection.Open();

                    string sql;
                    // Only mode 0 selects by batID, sorted by name. Any other value, not just 1,
                    // looks up the rows whose compteur equals site.
                    if (mode == 0)
                    {
                       // Example: site 4 with mode 0 gives SELECT * FROM capteurs WHERE
                       // ((capteurs.batID)=4) ORDER BY capteurs.name;
                       sql = "SELECT * FROM capteurs WHERE ((capteurs.batID)=" + site.ToString() + ") ORDER BY capteurs.name;";
                    }
                    else
                    {
                        sql = "SELECT * FROM capteurs WHERE ((capteurs.compteur)=" + site.ToString() + ");";
                    }
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    // Fields are taken by ordinal from SELECT *, so the table's column order must
                    // match the indexes below, 0 for id through 18 for ipx800Port, as in the
                    // header comment. Adding or reordering a table column shifts every later
                    // field.
                    SqlDataReader myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        // Each assignment is skipped when its column is NULL. A NULL column
                        // therefore leaves that field at the value the capteur constructor gives
                        // it.
                        capteur user = new capteur();
                        // The typed getters throw if a stored value has a different type. That
                        // ends the loop, and the rows already added are returned.
                        if (!myDataReader.IsDBNull(0)) user.id = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1)) user.IEEE = myDataReader.GetString(1);
                        if (!myDataReader.IsDBNull(2)) user.name = myDataReader.GetString(2);
                        if (!myDataReader.IsDBNull(3)) user.batID = myDataReader.GetInt32(3);
                        if (!myDataReader.IsDBNull(4)) user.roomID = myDataReader.GetInt32(4);
                        if (!myDataReader.IsDBNull(5)) user.bat = myDataReader.GetInt32(5);
                        if (!myDataReader.IsDBNull(6)) user.batDate = myDataReader.GetDateTime(6);
                        if (!myDataReader.IsDBNull(7)) user.occupancy = myDataReader.GetInt32(7);
                        if (!myDataReader.IsDBNull(8)) user.occupancyDate = myDataReader.GetDateTime(8);
                        if (!myDataReader.IsDBNull(9)) user.lastMessage = myDataReader.GetDateTime(9);
                        if (!myDataReader.IsDBNull(10)) user.Param1 = myDataReader.GetString(10);
                        if (!myDataReader.IsDBNull(11)) user.Param2 = myDataReader.GetString(11);
                        if (!myDataReader.IsDBNull(12)) user.Param3 = myDataReader.GetString(12);
                        if (!myDataReader.IsDBNull(13)) user.Param4 = myDataReader.GetString(13);
                        if (!myDataReader.IsDBNull(14)) user.Param5 = myDataReader.GetString(14);
                        if (!myDataReader.IsDBNull(15)) user.Flags = myDataReader.GetInt32(15);
                        if (!myDataReader.IsDBNull(16)) user.ctype = myDataReader.GetInt32(16);
                        if (!myDataReader.IsDBNull(17)) user.ipx800ID = myDataReader.GetInt32(17);
                        if (!myDataReader.IsDBNull(18)) user.ipx800Port = myDataReader.GetInt32(18);

                        allNodes.Add(user);
                    }
                    myDataReader.Close();
                    myDataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // Reaching this catch mid-read still returns the nodes collected so far. Callers
                // see them as an ordinary result.
                error = e.Message;
                TVT.AjouteDebug("getcapteursSQL: error=" + error );
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("getcapteursSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }

            // Never null. An empty list means either no matching node or a failure, and only the
            // log and the error field tell these apart.
            return allNodes;
        }
        // ------------------------------------------------------------------------------------
        public void capteurUpdateSQL(capteur user)
        {
            SqlConnection myConnection = null;
            // Timing starts before the connection is opened, so the traced duration covers
            // opening, the delegated update and closing.
            int startingTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // Delegates to the overload below, which builds and runs the UPDATE and
                    // catches its own errors. This catch therefore mostly sees connection
                    // failures.
                    capteurUpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("capteurUpdateSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("capteurUpdateSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }
        }
        // ------------------------------------------------------------------------------------
        public void capteurUpdateSQL(SqlConnection myConnection, capteur user)
        {
            try
            {
                // Rewrites the editable columns of the rows whose compteur equals user.id. bat,
                // batDate, occupancy and occupancyDate are not touched and are written by
                // gereCapteurCommande instead. lastMessage is not written here either.
                string sql = "UPDATE capteurs SET capteurs.[" + "IEEE]=@IEEE";
                sql += ",capteurs.[" + "name]=@name";
                // Integer fields are inlined as quoted literals, while text fields go through the
                // @ placeholders. Each @ name in the string needs a matching Parameters.Add below,
                // or the command fails.
                sql = sql + ",capteurs.[" + "batID]='" + user.batID.ToString() + "'";
                sql = sql + ",capteurs.[" + "roomID]='" + user.roomID.ToString() + "'";
                sql += ",capteurs.[" + "Param1]=@Param1";
                sql += ",capteurs.[" + "Param2]=@Param2";
                sql += ",capteurs.[" + "Param3]=@Param3";
                sql += ",capteurs.[" + "Param4]=@Param4";
                sql += ",capteurs.[" + "Param5]=@Param5";
                sql = sql + ",capteurs.[" + "flags]='" + user.Flags.ToString() + "'";
                sql = sql + ",capteurs.[" + "ctype]='" + user.ctype.ToString() + "'";
                sql = sql + ",capteurs.[" + "ipx800ID]='" + user.ipx800ID.ToString() + "'";
                sql = sql + ",capteurs.[" + "ipx800Port]='" + user.ipx800Port.ToString() + "'";
                // The key comes from user.id, the field getCapteursSQL fills from column 0 and
                // capteurAddSQL sets from the identity. Example: id 15 ends the statement with
                // WHERE ((capteurs.compteur)=15);
                sql = sql + " WHERE ((capteurs.compteur)=" + user.id.ToString() + ");";
                // The logged text shows the placeholders rather than the text values. It does
                // include the inlined integers and the target id.
                TVT.AjouteDebug("capteurUpdateCE:" + sql);
                SqlCommand myCommand = new SqlCommand(sql);

                // NVarChar 255 is used for IEEE and name, and 4000 for the five Param texts. The
                // insert overload declares the same sizes.
                SqlParameter IEEE = myCommand.Parameters.Add("@IEEE", System.Data.SqlDbType.NVarChar, 255);
                IEEE.Value = user.IEEE;
                SqlParameter name = myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                name.Value = user.name;
                SqlParameter Param1 = myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                Param1.Value = user.Param1;
                SqlParameter Param2 = myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                Param2.Value = user.Param2;
                SqlParameter Param3 = myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                Param3.Value = user.Param3;
                SqlParameter Param4 = myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                Param4.Value = user.Param4;
                SqlParameter Param5 = myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                Param5.Value = user.Param5;

                // The caller owns this connection. It must already be open, and this method
                // neither opens nor closes it, so one connection can serve several of these calls.
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                // Errors stay inside this overload. A failed update therefore never reaches the
                // outer overload's catch and looks like success there.
                error = e.Message;
                TVT.AjouteDebug("capteurUpdateCE error:" + error);
            }
        }
        // ------------------------------------------------------------------------------------
        public void capteurDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                // Deletes the rows whose compteur equals id on the caller's open connection.
                // Opening, closing and disposing are left to the caller.
                string sql = "DELETE FROM capteurs WHERE (((capteurs.compteur)=" + id.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("capteurDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        // ------------------------------------------------------------------------------------
        public void capteurDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                // Deletes every capteur whose batID equals id. This is the same set getCapteursSQL
                // returns in mode 0 for that value.
                string sql = "DELETE FROM capteurs WHERE (((capteurs.batID)=" + id.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("capteurDeleteAllSQL error:" + e.Message);
            }
        }
        // ------------------------------------------------------------------------------------
        public int capteurAddSQL(capteur user)
        {
            // Stays 0 when the connection cannot be opened. The caller thus gets the same 0 as
            // when the inner overload skips the insert or fails.
            int newSerial = 0;
            int startingTime = Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // On success the inner overload also stores the new key in user.id, so the
                    // returned value and user.id agree.
                    newSerial = capteurAddSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("capteurUpdateSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("capteurUpdateSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }
            return newSerial;
        }
        // ------------------------------------------------------------------------------------
        public int capteurAddSQL(SqlConnection myConnection, capteur user)
        {
	        try
	        {
                // Only both fields equal to the empty string skip the insert. A null in either
                // field fails this equality, and the insert goes ahead.
                if (user.IEEE == "" && user.name=="") // do not insert "empty" value -> it is used as a "discovery" to allow unnamed nodes in database
                {
                    return 0;
                }
                // The column list must stay in the same order as the values appended below: two
                // text placeholders, six quoted integers, then Param1 to Param5. bat, batDate,
                // occupancy, occupancyDate and lastMessage are not supplied, so they take the
                // table defaults or NULL.
                string sql = "INSERT INTO capteurs([IEEE],[name],[batID],[roomID],[flags],[ctype],[ipx800ID],[ipx800Port],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                sql += "@IEEE,";
                sql += "@name,";
                // Example: batID 4 and roomID 2 append '4','2' right after @IEEE,@name.
                sql = sql + "'" + user.batID.ToString() + "',";
                sql = sql + "'" + user.roomID.ToString() + "',";
                sql = sql + "'" + user.Flags.ToString() + "',";
                sql = sql + "'" + user.ctype.ToString() + "',";
                sql = sql + "'" + user.ipx800ID.ToString() + "',";
                sql = sql + "'" + user.ipx800Port.ToString() + "',";
                sql += "@Param1,";
                sql += "@Param2,";
                sql += "@Param3,";
                sql += "@Param4,";
                sql += "@Param5);";
                TVT.AjouteDebug("capteurAddSql:" + sql);
                SqlCommand myCommand = new SqlCommand(sql);
                // Each placeholder appended above gets its parameter here. Renaming one side
                // without the other makes the insert fail, and the catch then returns 0.
                SqlParameter IEEE = myCommand.Parameters.Add("@IEEE", System.Data.SqlDbType.NVarChar, 255);
                IEEE.Value = user.IEEE;
                SqlParameter name = myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                name.Value = user.name;
                SqlParameter Param1 = myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                Param1.Value = user.Param1;
                SqlParameter Param2 = myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                Param2.Value = user.Param2;
                SqlParameter Param3 = myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                Param3.Value = user.Param3;
                SqlParameter Param4 = myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                Param4.Value = user.Param4;
                SqlParameter Param5 = myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                Param5.Value = user.Param5;

                myCommand.Connection = myConnection;
		        // The identity query below must follow on this same command and connection, for
		        // the session reason given in GCMSiteUserAddSQL.
		        myCommand.ExecuteNonQuery();
                sql = "Select @@Identity";
                myCommand.CommandText = sql;
                // Writes the new key into user.id and returns it. If the insert succeeds but this
                // read fails, the row exists, yet 0 is returned and user.id keeps its old value.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
                return user.id;
            }
	        catch (Exception e)
	        {
                error = e.Message;
                TVT.AjouteDebug("capteurAddSql: error:" + error);
	        }

	        // Reached only after a caught exception. Together with the early return for empty
	        // input, 0 means no key was obtained.
	        return 0;
        }
        // ------------------------------------------------------------------------------------

        public void gereCapteurCommande(int idCapteur, int numCom, int numParam, DateTime dt, string Param1)
        {
            // numcom
            // 1=change ctype capteur
            // 2=change bat capteur
            // 3=change occupancy capteur
            // 4=change Param1 capteur

            SqlConnection myConnection = null;
            // A connection is opened on every call, even when numCom matches no case and nothing
            // runs.
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // numCom picks the columns to change on the rows whose compteur equals
                    // idCapteur. numParam is the new integer for cases 1 to 3, dt supplies the
                    // timestamps for cases 2 and 3, and Param1 is used only by case 4. Any other
                    // numCom leaves the table untouched.
                    switch(numCom)
                    {
                        case 1: // change static value
                                // sql and myCommand are declared in this case, but the whole
                                // switch block is one scope, so cases 2 to 4 assign and reuse
                                // them. Moving a later case above this one, or removing this one,
                                // requires declaring them elsewhere. Example: idCapteur 9 and
                                // numParam 2 give UPDATE capteurs SET capteurs.[ctype]='2' WHERE
                                // ((capteurs.compteur)=9);
                                string sql = "UPDATE capteurs SET " + "capteurs.[ctype]='"+ numParam.ToString()+"'";
                                sql +=" WHERE ((capteurs.compteur)=" + idCapteur.ToString() + ");";
                                
                                SqlCommand myCommand = new SqlCommand(sql);
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                                break;
                        case 2: //mAm capteur
                            // Stores numParam as bat and stamps batDate with dt in the same
                            // statement, so the two values always change together.
                            sql = "UPDATE capteurs SET " + "capteurs.[bat]='"+ numParam.ToString()+"'";
                                sql += ",capteurs.[batDate]=@batDate";
                                sql +=" WHERE ((capteurs.compteur)=" + idCapteur.ToString() + ");";
                                
                                myCommand = new SqlCommand(sql);
                                // dt is sent as a typed DateTime parameter rather than inlined
                                // text, so its format does not depend on culture settings.
                                myCommand.Parameters.Add("@batDate", System.Data.SqlDbType.DateTime).Value = dt;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                                break;

                        case 3: //change occupancy capteur
                            // An occupancy change stamps both occupancyDate and batDate with the
                            // same dt. batDate therefore moves on occupancy reports as well as on
                            // case 2.
                            sql = "UPDATE capteurs SET " + "capteurs.[occupancy]='" + numParam.ToString() + "'";
                                sql += ",capteurs.[occupancyDate]=@occupancyDate";
                                sql += ",capteurs.[batDate]=@batDate";
                                sql +=" WHERE ((capteurs.compteur)=" + idCapteur.ToString() + ");";
                                
                                myCommand = new SqlCommand(sql);
                                myCommand.Parameters.Add("@occupancyDate", System.Data.SqlDbType.DateTime).Value = dt;
                                myCommand.Parameters.Add("@batDate", System.Data.SqlDbType.DateTime).Value = dt;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                                // Only this case writes a log line for its change.
                                TVT.AjouteDebug("gereCapteurCommande: id=" + idCapteur.ToString() + " occupancy="+numParam.ToString());
                                break;

                        case 4: // change param1
                                // The text goes through an NVarChar 4000 parameter, the same size
                                // capteurUpdateSQL uses for Param1. numParam and dt are ignored in
                                // this case.
                                sql = "UPDATE capteurs SET " + "capteurs.[Param1]=@param1";
                                sql +=" WHERE ((capteurs.compteur)=" + idCapteur.ToString() + ");";

                                myCommand = new SqlCommand(sql);
                                myCommand.Parameters.Add("@param1", System.Data.SqlDbType.NVarChar, 4000).Value = Param1;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                                break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including Open, is stored in error and logged. The caller cannot
                // tell which case ran or whether a row matched.
                error = e.Message;
                TVT.AjouteDebug("gereCapteurCommande: error:" + error);
            }
            finally  //incondionnal call of the close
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

        // ------------------------------------------------------------------------------------
        // ------------------------------------------------------------------------------------
        // QUERY ALL IPX800 LINKED TO A SITE (OR ONE IPX800 BY ITS ID)
        public List<IPX800> getIPX800SQL(int site, int mode) // mode : 1 -> pas de tri selon la value
        {

            // As with the nodes query, a failure returns an empty list or the units read before
            // the error.
            List<IPX800> allIPX800 = new List<IPX800>();
            SqlConnection myConnection = null;
            int startingTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection!=null)
                { 
                    myConnection.Open();

                    string sql;
                    // Only mode 0 selects by batimentId, sorted by name. Any other value looks up
                    // the rows whose compteur equals site.
                    if (mode == 0)
                    {
                        // Example: site 4 with mode 0 gives SELECT * FROM IPX800 WHERE
                        // ((IPX800.batimentId)=4) ORDER BY IPX800.name;
                        sql = "SELECT * FROM IPX800 WHERE ((IPX800.batimentId)=" + site.ToString() + ") ORDER BY IPX800.name;";
                    }
                    else
                    {

                        sql = "SELECT * FROM IPX800 WHERE ((IPX800.compteur)=" + site.ToString() + ");";
                    }
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    // Fields are read by ordinal, 0 for id through 17 for valsLastModified. The
                    // IPX800 table's column order must stay in step with these indexes.
                    SqlDataReader myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        IPX800 user = new IPX800();
                        // As in getCapteursSQL, a NULL column leaves that field at the IPX800
                        // constructor's value.
                        if (!myDataReader.IsDBNull(0)) user.id = myDataReader.GetInt32(0);
                        if (!myDataReader.IsDBNull(1)) user.batimentId = myDataReader.GetInt32(1);
                        if (!myDataReader.IsDBNull(2)) user.name = myDataReader.GetString(2);
                        if (!myDataReader.IsDBNull(3)) user.description = myDataReader.GetString(3);
                        if (!myDataReader.IsDBNull(4)) user.Flags1 = myDataReader.GetInt32(4);
                        if (!myDataReader.IsDBNull(5)) user.Flags2 = myDataReader.GetInt32(5);
                        if (!myDataReader.IsDBNull(6)) user.Param1 = myDataReader.GetString(6);
                        if (!myDataReader.IsDBNull(7)) user.Param2 = myDataReader.GetString(7);
                        if (!myDataReader.IsDBNull(8)) user.Param3 = myDataReader.GetString(8);
                        if (!myDataReader.IsDBNull(9)) user.Param4 = myDataReader.GetString(9);
                        if (!myDataReader.IsDBNull(10)) user.Param5 = myDataReader.GetString(10);
                        if (!myDataReader.IsDBNull(11)) user.state = myDataReader.GetInt32(11);
                        if (!myDataReader.IsDBNull(12)) user.stateLastModified = myDataReader.GetDateTime(12);
                        if (!myDataReader.IsDBNull(13)) user.output1 = myDataReader.GetInt32(13);
                        if (!myDataReader.IsDBNull(14)) user.output2 = myDataReader.GetInt32(14);
                        if (!myDataReader.IsDBNull(15)) user.input1 = myDataReader.GetInt32(15);
                        if (!myDataReader.IsDBNull(16)) user.input2 = myDataReader.GetInt32(16);
                        if (!myDataReader.IsDBNull(17)) user.valsLastModified = myDataReader.GetDateTime(17);
                        allIPX800.Add(user);
                    }
                    myDataReader.Close();
                    myDataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getIPX800SQL: error=" + error);
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("getIPX800SQL: duration of SQL: " + endingTime.ToString() + "ms");
            }

            // Never null. An empty list covers both no match and failure.
            return allIPX800;
        }
        // ------------------------------------------------------------------------------------
        public void IPX800UpdateSQL(IPX800 user)
        {
            SqlConnection myConnection = null;
            int startingTime = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // Opens the connection and delegates. The overload below catches its own
                    // errors, so this catch mostly sees connection failures.
                    IPX800UpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("IPX800UpdateSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("IPX800UpdateSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }
        }
        // ------------------------------------------------------------------------------------
        public void IPX800UpdateSQL(SqlConnection myConnection, IPX800 user)
        {
            try
            {
                // Updates name, Description, Flags1, Flags2 and the five Param texts of the rows
                // whose compteur equals user.id. batimentId, state, the output and input fields
                // and both timestamps keep their stored values.
                string sql = "UPDATE IPX800 SET IPX800.[" + "name]=@name";
                sql += ",IPX800.[" + "Description]=@Description";

                // The two flag integers are inlined as quoted literals. Example: Flags1 3 appends
                // ,IPX800.[Flags1]='3'.
                sql = sql + ",IPX800.[" + "Flags1]='" + user.Flags1.ToString() + "'";
                sql = sql + ",IPX800.[" + "Flags2]='" + user.Flags2.ToString() + "'";

                sql += ",IPX800.[" + "Param1]=@Param1";
                sql += ",IPX800.[" + "Param2]=@Param2";
                sql += ",IPX800.[" + "Param3]=@Param3";
                sql += ",IPX800.[" + "Param4]=@Param4";
                sql += ",IPX800.[" + "Param5]=@Param5";
                sql = sql + " WHERE ((IPX800.compteur)=" + user.id.ToString() + ");";
                TVT.AjouteDebug("IPX800UpdateSQL:" + sql);
                // The statement text holds only the @Param1 placeholder, so this second line is
                // what puts the actual Param1 value in the log.
                TVT.AjouteDebug("IPX800UpdateSQL Param1:" + user.Param1);
                SqlCommand myCommand = new SqlCommand(sql);

                // Each placeholder in the statement needs its parameter added here before
                // execution.
                SqlParameter name = myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                name.Value = user.name;
                SqlParameter description = myCommand.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000);
                description.Value = user.description;

                SqlParameter Param1 = myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                Param1.Value = user.Param1;
                SqlParameter Param2 = myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                Param2.Value = user.Param2;
                SqlParameter Param3 = myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                Param3.Value = user.Param3;
                SqlParameter Param4 = myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                Param4.Value = user.Param4;
                SqlParameter Param5 = myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                Param5.Value = user.Param5;

                // The caller supplies an already open connection and keeps ownership of it. This
                // overload never opens or closes it.
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                // Failures stay inside this overload and do not reach the self-connecting caller's
                // catch.
                error = e.Message;
                TVT.AjouteDebug("IPX800UpdateSQL error:" + error);
            }
        }
        // ------------------------------------------------------------------------------------
        public void IPX800DeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                // Deletes the rows whose compteur equals id on the caller's open connection.
                string sql = "DELETE FROM IPX800 WHERE (((IPX800.compteur)=" + id.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("IPX800DeleteSQL: duration of SQL: " + e.Message);
            }
        }
        // ------------------------------------------------------------------------------------
        public void IPX800DeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                // Deletes every unit whose batimentId equals id. This is the same set getIPX800SQL
                // returns in mode 0 for that value.
                string sql = "DELETE FROM IPX800 WHERE (((IPX800.batimentId)=" + id.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("IPX800DeleteAllSQL error:" + e.Message);
            }
        }
        // ------------------------------------------------------------------------------------
        public int IPX800AddSQL(IPX800 user)
        {
            // Stays 0 if the connection cannot be opened, matching the inner overload's 0 on
            // failure.
            int newSerial = 0;
            int startingTime = Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection!=null)
                { 
                    myConnection.Open();
                    // On success the inner overload also sets user.id, so the returned value
                    // equals it.
                    newSerial = IPX800AddSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("IPX800UpdateSQL: error:" + error);
            }
            finally  //incondionnal call of the close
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
            if (TVT.traceDuration)
            {
                int endingTime = (Environment.TickCount & Int32.MaxValue) - startingTime;
                TVT.AjouteDebug("IPX800UpdateSQL: duration of SQL: " + endingTime.ToString() + "ms");
            }
            return newSerial;
        }
        // ------------------------------------------------------------------------------------
        public int IPX800AddSQL(SqlConnection myConnection, IPX800 user)
        {
            try
            {
                // The column list and the appended values must stay in the same order. name,
                // Description and the five Param texts go through placeholders, while batimentId,
                // Flags1 and Flags2 are inlined. state, the outputs, the inputs and both
                // timestamps are not supplied.
                string sql = "INSERT INTO IPX800([name],[batimentId],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                sql += "@name,";
                // Example: batimentId 4 appends '4', right after @name, matching the second column
                // in the list.
                sql = sql + "'" + user.batimentId.ToString() + "',";
                sql += "@description,";
                sql = sql + "'" + user.Flags1.ToString() + "',";
                sql = sql + "'" + user.Flags2.ToString() + "',";
                sql += "@Param1,";
                sql += "@Param2,";
                sql += "@Param3,";
                sql += "@Param4,";
                sql += "@Param5);";
                TVT.AjouteDebug("IPX800AddSql:" + sql);
                SqlCommand myCommand = new SqlCommand(sql);
                // Each @ placeholder appended above gets its parameter here. The names must match
                // the placeholders, or the insert fails and 0 is returned.
                SqlParameter name = myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255);
                name.Value = user.name;
                SqlParameter description = myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 255);
                description.Value = user.description;
                SqlParameter Param1 = myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000);
                Param1.Value = user.Param1;
                SqlParameter Param2 = myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000);
                Param2.Value = user.Param2;
                SqlParameter Param3 = myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000);
                Param3.Value = user.Param3;
                SqlParameter Param4 = myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000);
                Param4.Value = user.Param4;
                SqlParameter Param5 = myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000);
                Param5.Value = user.Param5;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                // The identity is read on the same command and connection as the insert, for the
                // session reason given in GCMSiteUserAddSQL.
                sql = "Select @@Identity";
                myCommand.CommandText = sql;
                // The new key goes into user.id and is also the return value. On any earlier
                // failure user.id is left unchanged.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
                return user.id;
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("IPX800AddSql: error:" + error);
            }

            // Reached only after a caught exception, so 0 signals that no key was obtained.
            return 0;
        }
        // ------------------------------------------------------------------------------------
        // ------------------------------------------------------------------------------------
    }
}
