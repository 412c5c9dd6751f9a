/*
 * Keeps the Serveurs, IPTVChannels and other local SQL Server Compact tables of
 * TVToolsLocalDatabase up to date. Each public method opens its own connection from
 * myConnectionString (or myConnectionStringRead for reading channels), runs its statements and
 * closes the connection in finally. Failures are not thrown: they go to the shared error field or
 * to TVT.AjouteDebug. The exceptions are the helpers that take a ref SqlCeConnection, which run on
 * the caller's open connection. findServeurCE writes a connection stamp that findServeur1CE can
 * later compare, and findServeur2CE creates or re-keys the server rows both of them look up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlServerCe;
using System.Text;
using System.Globalization;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the compteur of the Serveurs row whose company and key match, or 0. It also
        /// writes the match's Problem value into problem and a time stamp into dts, and appends a
        /// trace to message. Up to two passes run. The first runs only when url is not empty, and
        /// it matches when company equals the stored Company joined to url by "_". For example,
        /// stored "acme" with url "tv1" matches company "acme_tv1". The second pass runs only if
        /// the first found nothing, and it matches company against Company as stored.
        /// </summary>
        public int findServeurCE(String key, String company, String myDatas, String url, ref String dts, ref int problem, ref String message)
        {
            // doit becomes 1 only when both name and key match. ID stays 0 unless that happens and
            // compteur parses, so a non-zero ID implies doit is 1.
            int ID = 0, doit = 0;
            // dts stays empty unless the UPDATE below is reached, so callers can tell a stamped
            // connection from a failed one.
            dts = "";
            String strSQL, myID, sKey, sUrl = "", sCompany = "";

            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    sKey = ""; sCompany = "";
                    doit = 0;
                    // The single ? is positional. Its value comes from the one parameter added
                    // below, whatever that parameter is named.
                    strSQL = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=?);";
                    // doing filter of source_url first
                    if ((url != ""))
                    {
                        SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                        myCmd.Connection = myConnection;
                        myCmd.Parameters.AddWithValue("@Name", company ?? "");
                        SqlCeDataReader myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            sCompany = myReader["Company"].ToString();
                            sCompany = sCompany + "_" + url;
                            myID = myReader["compteur"].ToString();
                            // on vérifie le nom et la clef
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                message += "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                // A wrong key does not end the loop. The next row with the same
                                // name is still tried.
                                if (sKey == key)
                                {
                                    message += "même key!!\r\n";
                                    doit = 1;
                                    ID = 0;
                                    try
                                    {
                                        // If compteur cannot be parsed, ID stays 0. The match then
                                        // counts (doit is 1) but no stamp is written.
                                        ID = myIntParse(myID);
                                    }
                                    catch
                                    {
                                    }
                                    sUrl = myReader["Problem"].ToString();
                                    try
                                    {
                                        // problem is only overwritten when Problem parses as an
                                        // integer. Otherwise the caller's value is kept. The loop
                                        // ends after the first full match in either case.
                                        problem = int.Parse(sUrl);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                else
                                    message += "not the same key!\r\n";
                            }
                        }
                        // The reader is closed before the second command runs on the same
                        // connection.
                        myReader.Close();
                        myReader.Dispose();
                    }
                    // This runs when url was empty or the suffixed name found no matching key.
                    if (doit == 0)
                    {
                        // le find a normal
                        SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                        myCmd.Connection = myConnection;
                        myCmd.Parameters.AddWithValue("@Name", company ?? "");
                        SqlCeDataReader myReader = myCmd.ExecuteReader();
                        while (myReader.Read())
                        {
                            sCompany = myReader["Company"].ToString();
                            myID = myReader["compteur"].ToString();
                            // on vérifie le nom et la clef
                            if (company == sCompany)
                            {
                                sKey = myReader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message += "même key!!\r\n";
                                    doit = 1;
                                    ID = 0;
                                    try
                                    {
                                        ID = myIntParse(myID);
                                    }
                                    catch
                                    {
                                    }
                                    sUrl = myReader["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(sUrl);
                                        break;
                                    }
                                    catch
                                    {
                                        break;
                                    }
                                }
                                else
                                    message += "not the same key!\r\n";
                                // The stored and given keys are traced for every row with the same
                                // name, whether they matched or not.
                                message += "sKey=" + sKey + " key=" + key + "\r\n";
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                    // on met à jour la date de dernière connexion
                    if (ID != 0)
                    {
                        message += "ID=" + ID.ToString() + "\r\n";
                        // The date part is forced to day/month/year with fr-FR. The time part uses
                        // ToShortTimeString, so it follows the current culture. findServeur1CE
                        // compares this exact text, so both must be built the same way.
                        DateTime dt = DateTime.Now;
                        CultureInfo MyCI = new CultureInfo("fr-FR");
                        dts = dt.ToString("dd/MM/yyyy", MyCI) + " " + dt.ToShortTimeString();
                        // Only the URL goes in as a parameter. The stamp and the ID are written
                        // into the SQL text.
                        strSQL = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
                        strSQL = strSQL + " WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                        SqlCeCommand myCmd1 = new SqlCeCommand(strSQL);
                        myCmd1.Connection = myConnection;
                        if ((myDatas == null) || (myDatas == ""))
                        {
                            myCmd1.Parameters.Add("@URL", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            // The declared size is twice the string length plus one. For example,
                            // "abc" gives length 4 and size 8.
                            int length = myDatas.Length;
                            length++;
                            myCmd1.Parameters.Add("@URL", SqlDbType.NVarChar, length * 2).Value = myDatas;
                        }
                        myCmd1.ExecuteNonQuery();
                        myCmd1.Dispose();

                    }
                    else
                        message += "ID=0!!!\r\n";
                    // If no match was found, ID is forced to 0 here, so the method returns 0 for
                    // "not found".
                    if (doit == 0)
                    {
                        message += "doit=false!!!\r\n";
                        ID = 0;
                    }

                }
                else
                    message += "myConnection is null \r\n";
            }
            catch (Exception myE)
            {
                // An exception after a match leaves ID as found, so a non-zero return does not
                // prove the stamp was written. The error text is also appended to message.
                error = "findAndroid " + myE.Message;
                message += " exception: " + myE.Message;
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }
            return ID;
        }

        /// <summary>
        /// Returns true only when the Last Connexion stored for compteur ID equals dts, for example
        /// the stamp findServeurCE handed back. name receives the row's Company. If no row exists,
        /// error is set, dtsBase stays empty and name is left unchanged.
        /// </summary>
        public bool findServeur1CE(int ID, String dts, ref String dtsBase, ref String name)
        {
            bool trouve = false;
            // id est en fait le compteur du serveur
            String strSQL;

            dtsBase = "";
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The integer ID is written into the SQL text, so only one row per compteur is
                    // expected. Only the first row read is used.
                    strSQL = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";

                    SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                    myCmd.Connection = myConnection;
                    SqlCeDataReader myReader = myCmd.ExecuteReader();

                    if (myReader.Read())
                    {
                        // valeurs
                        dtsBase = myReader["Last Connexion"].ToString();
                        if (dtsBase == dts)
                            trouve = true;
                        name = myReader["Company"].ToString();
                    }
                    else
                        error = "findServeur1CE error cannot find id=" + ID.ToString();
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myE)
            {
                error = "findServeur1CE " + myE.Message;
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }
            return trouve;
        }

        /// <summary>
        /// Finds the Serveurs row whose Company equals serveurName. If one exists, it stores key in
        /// key1 and sets Problem to 0. If none exists, it inserts a row with that name and key.
        /// Either way it returns the row's compteur, or 0 after any exception.
        /// </summary>
        public int findServeur2CE(String serveurName, String key)
        {
            int ID = 0;
            String strSQL;

            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Every row is read and the name is compared here in C#, not with a WHERE
                    // clause.
                    strSQL = "SELECT * FROM Serveurs;";

                    SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                    myCmd.Connection = myConnection;
                    string dbKey = "";
                    bool doit = false;
                    SqlCeDataReader myReader = myCmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        // valeurs
                        dbKey = myReader["Company"].ToString();
                        string myID = myReader["compteur"].ToString();
                        // ID is reset and parsed for each row, so it holds the matched row's
                        // compteur when the loop breaks. If compteur cannot be parsed, the UPDATE
                        // below targets compteur 0.
                        ID = 0;
                        try
                        {
                            ID = myIntParse(myID);
                        }
                        catch
                        {
                        }
                        if (serveurName == dbKey)
                        {
                            doit = true;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (doit)
                    {
                        // Resetting Problem to '0' is what findServeurCE later returns through its
                        // problem argument.
                        SqlCeCommand myCmd1 = new SqlCeCommand("UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0'" + 
                            " WHERE ((Serveurs.compteur)=" + ID.ToString() + ");");
                        if ((key == null) || (key == ""))
                        {
                            myCmd1.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int length = key.Length;
                            length++;
                            myCmd1.Parameters.Add("@key1", SqlDbType.NVarChar, length * 2).Value = key;
                        }
                        myCmd1.Connection = myConnection;
                        myCmd1.ExecuteNonQuery();
                        myCmd1.Dispose();
                    }
                    else
                    {
                        // The two ? placeholders are filled in the order the parameters are added:
                        // Company first, then key1.
                        SqlCeCommand myCmd1 = new SqlCeCommand("INSERT INTO Serveurs([Company],[key1]) VALUES (?,?);");
                        if ((serveurName == null) || (serveurName == ""))
                        {
                            myCmd1.Parameters.Add("@Company", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int length = serveurName.Length;
                            length++;
                            myCmd1.Parameters.Add("@Company", SqlDbType.NVarChar, length * 2).Value = serveurName;
                        }
                        if ((key == null) || (key == ""))
                        {
                            myCmd1.Parameters.Add("@key1", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            int length = key.Length;
                            length++;
                            myCmd1.Parameters.Add("@key1", SqlDbType.NVarChar, length * 2).Value = key;
                        }
                        myCmd1.Connection = myConnection;
                        myCmd1.ExecuteNonQuery();
                        // @@Identity is read on the same open connection right after the INSERT,
                        // giving the compteur just generated. The command object is reused, and
                        // its leftover parameters are not used by the new text.
                        myCmd1.CommandText = "Select @@Identity";
                        ID = Convert.ToInt32(myCmd1.ExecuteScalar());
                        myCmd1.Dispose();
                    }
                }
            }
            catch (Exception myE)
            {
                error = "findServeur2CE " + myE.Message;
                ID = 0;
            }
            finally
            {
                if ((myConnection != null) && (myConnection.State == ConnectionState.Open))
                    myConnection.Close();
            }
            return ID;
        }

        /// <summary>
        /// Empties Journal and then JournalModif on one connection. If the first DELETE throws,
        /// JournalModif is left as is and only a debug line records it.
        /// </summary>
        public void resetJournalModifCE()
        {
            SqlCeConnection myConnection = null;
            // The mask clears the sign bit, so both readings fall in 0..Int32.MaxValue. If the
            // counter passes Int32.MaxValue between the two readings, the difference comes out
            // negative.
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM Journal;");
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    SqlCeCommand myCmd1 = new SqlCeCommand("DELETE FROM JournalModif;");
                    myCmd1.Connection = myConnection;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();
                }
            }
            catch (Exception myE)
            {
                TVT.AjouteDebug("resetJournalModif error: " + myE.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The duration is logged only when TVT.traceDuration is set. It covers opening the
            // connection as well as the SQL.
            if (TVT.traceDuration)
            {
                int tickStop = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("resetJournalModif: duration of SQL: " + tickStop.ToString() + "ms");
            }
        }


        /// <summary>
        /// Deletes every row of Jobs, with the same error logging and optional timing as
        /// resetJournalModifCE.
        /// </summary>
        public void clearJobsCE()
        {
            SqlCeConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM Jobs;");
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception myE)
            {
                TVT.AjouteDebug("clearJobs error: " + myE.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickStop = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + tickStop.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes the RensDate, RensNum, RensString and RensMemo rows whose numId equals id. The
        /// deletes run one by one, so an exception part-way leaves the later tables untouched.
        /// </summary>
        public void clearInfosIDCE(int id)
        {
            SqlCeConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));");
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    SqlCeCommand myCmd1 = new SqlCeCommand("DELETE FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));");
                    myCmd1.Connection = myConnection;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();
                    SqlCeCommand myCmd2 = new SqlCeCommand("DELETE FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));");
                    myCmd2.Connection = myConnection;
                    myCmd2.ExecuteNonQuery();
                    myCmd2.Dispose();
                    SqlCeCommand myCmd3 = new SqlCeCommand("DELETE FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));");
                    myCmd3.Connection = myConnection;
                    myCmd3.ExecuteNonQuery();
                    myCmd3.Dispose();
                }
            }
            catch (Exception myE)
            {
                TVT.AjouteDebug("clearJobs error: " + myE.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickStop = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + tickStop.ToString() + "ms");
            }
        }

        /// <summary>
        /// Reads all IPTVChannels rows, sorted by name, into new IPTVChannel objects using the
        /// read-only connection string. company_ID does not filter the query. On error, the rows
        /// read so far are still returned and error is set.
        /// </summary>
        public List<IPTVChannel> getIPTVChannelsListCE(int company_ID)
        {
            List<IPTVChannel> myListKeys = new List<IPTVChannel>();

            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCeCommand myCmd = new SqlCeCommand("SELECT * FROM IPTVChannels ORDER BY IPTVChannels.name;");
                    myCmd.Connection = myConnection;
                    SqlCeDataReader myReader = myCmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        // valeurs
                        IPTVChannel myKey = new IPTVChannel();
                        // Columns are read by position, so the table must have compteur, number,
                        // name and logo as its first four columns. A NULL column leaves that field
                        // at the IPTVChannel default.
                        if (!myReader.IsDBNull(0))
                            myKey.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            myKey.number = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            myKey.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            myKey.logo = myReader.GetString(3);
                        myListKeys.Add(myKey);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myE)
            {
                error = myE.Message;
                TVT.AjouteDebug("getIPTVChannelsListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myListKeys;
        }

        /// <summary>
        /// Writes name, logo and number to the IPTVChannels row whose compteur matches
        /// user.compteur. Errors go only to the error field.
        /// </summary>
        public void TVTIPTVChannelUpdateCE(IPTVChannel user)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL = "UPDATE IPTVChannels SET IPTVChannels.[name]=?,IPTVChannels.[logo]=?,";
                    // number and compteur are written into the SQL text. Only name and logo are
                    // parameters.
                    strSQL += "IPTVChannels.[number]='" + user.number.ToString() + "'";
                    strSQL += " WHERE ((IPTVChannels.compteur)=" + user.compteur.ToString() + ");";
                    TVT.AjouteDebug("TVTIPTVChannelUpdate:" + strSQL);
                    SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                    // Parameters must be added in the same order as the ? marks, name then logo.
                    // Both are declared as 50-character NVarChar, and a null value is sent as an
                    // empty string.
                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name ?? "";
                    myCmd.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo ?? "";
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
                return;
            }
            catch (Exception myE)
            {
                error = myE.Message;
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes one channel row on a connection the caller has already opened. It has no try
        /// block, so exceptions reach the caller.
        /// </summary>
        public void TVTIPTVChannelDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM IPTVChannels WHERE (((IPTVChannels.compteur)=" + id.ToString() + "));");
            myCmd.Connection = myConnection;
            myCmd.ExecuteNonQuery();
            myCmd.Dispose();
        }

        /// <summary>
        /// Opens its own connection for TVTIPTVChannelDelete1CE and catches its exceptions into
        /// error.
        /// </summary>
        public void TVTIPTVChannelDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    TVTIPTVChannelDelete1CE(ref myConnection, id);
                }
                return;
            }
            catch (Exception myE)
            {
                error = myE.Message;
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts user as a new IPTVChannels row and writes the generated identity back into
        /// user.compteur. A null name or logo on the passed object is replaced by an empty string,
        /// so the caller's object changes even if the insert fails.
        /// </summary>
        public void TVTIPTVChannelAddCE(IPTVChannel user)
        {
            SqlCeConnection myConnection = null;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL = "INSERT INTO IPTVChannels([name],[logo],[number]) VALUES (";
                    strSQL += "?,"; // name
                    strSQL += "?,"; // logo
                    // number is put into the SQL text as a quoted literal after the two parameter
                    // placeholders.
                    strSQL = strSQL + "'" + user.number.ToString() + "');";
                    TVT.AjouteDebug("TVTIPTVChannelAdd:" + user.name);
                    if (user.name == null)
                        user.name = "";
                    if (user.logo == null)
                        user.logo = "";
                    SqlCeCommand myCmd = new SqlCeCommand(strSQL);
                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = user.name;
                    myCmd.Parameters.Add("@logo", SqlDbType.NVarChar, 50).Value = user.logo;
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    strSQL = "Select @@Identity";
                    myCmd.CommandText = strSQL;
                    // user.compteur is set only if both the INSERT and the identity query succeed.
                    // After an error it keeps its previous value.
                    user.compteur = Convert.ToInt32(myCmd.ExecuteScalar());
                    myCmd.Dispose();
                }
                return;
            }
            catch (Exception myE)
            {
                error = myE.Message;
                return;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears the media, Rens, schedule, user, journal and job tables. It keeps only the
        /// Companies and mainOptions rows that belong to myCompanyID. No transaction wraps the
        /// deletes, so an exception stops the sequence and the tables already emptied stay empty.
        /// </summary>
        public void resetDatabaseCE(int myCompanyID)
        {
            SqlCeConnection myConnection = null;
            int tickStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCeCommand myCmd = new SqlCeCommand("DELETE FROM MediaItems;");
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    SqlCeCommand myCmd1 = new SqlCeCommand("DELETE FROM RensDate;");
                    myCmd1.Connection = myConnection;
                    myCmd1.ExecuteNonQuery();
                    myCmd1.Dispose();
                    SqlCeCommand myCmd2 = new SqlCeCommand("DELETE FROM RensNum;");
                    myCmd2.Connection = myConnection;
                    myCmd2.ExecuteNonQuery();
                    myCmd2.Dispose();
                    SqlCeCommand myCmd3 = new SqlCeCommand("DELETE FROM RensString;");
                    myCmd3.Connection = myConnection;
                    myCmd3.ExecuteNonQuery();
                    myCmd3.Dispose();
                    SqlCeCommand myCmd4 = new SqlCeCommand("DELETE FROM RensMemo;");
                    myCmd4.Connection = myConnection;
                    myCmd4.ExecuteNonQuery();
                    myCmd4.Dispose();
                    SqlCeCommand myCmd5 = new SqlCeCommand("DELETE FROM Schedules;");
                    myCmd5.Connection = myConnection;
                    myCmd5.ExecuteNonQuery();
                    myCmd5.Dispose();
                    SqlCeCommand myCmd6 = new SqlCeCommand("DELETE FROM ScheduleLevels;");
                    myCmd6.Connection = myConnection;
                    myCmd6.ExecuteNonQuery();
                    myCmd6.Dispose();
                    SqlCeCommand myCmd7 = new SqlCeCommand("DELETE FROM ScheduleGroups;");
                    myCmd7.Connection = myConnection;
                    myCmd7.ExecuteNonQuery();
                    myCmd7.Dispose();
                    SqlCeCommand myCmd8 = new SqlCeCommand("DELETE FROM ScheduleElements;");
                    myCmd8.Connection = myConnection;
                    myCmd8.ExecuteNonQuery();
                    myCmd8.Dispose();
                    SqlCeCommand myCmd9 = new SqlCeCommand("DELETE FROM ScheduleElementItems;");
                    myCmd9.Connection = myConnection;
                    myCmd9.ExecuteNonQuery();
                    myCmd9.Dispose();
                    // <> keeps the row whose companyID equals myCompanyID. Every other company is
                    // removed.
                    SqlCeCommand myCmd10 = new SqlCeCommand("DELETE FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");");
                    myCmd10.Connection = myConnection;
                    myCmd10.ExecuteNonQuery();
                    myCmd10.Dispose();
                    SqlCeCommand myCmd11 = new SqlCeCommand("DELETE FROM users;");
                    myCmd11.Connection = myConnection;
                    myCmd11.ExecuteNonQuery();
                    myCmd11.Dispose();
                    SqlCeCommand myCmd12 = new SqlCeCommand("DELETE  FROM usersLog;");
                    myCmd12.Connection = myConnection;
                    myCmd12.ExecuteNonQuery();
                    myCmd12.Dispose();
                    SqlCeCommand myCmd13 = new SqlCeCommand("DELETE FROM usersOptions;");
                    myCmd13.Connection = myConnection;
                    myCmd13.ExecuteNonQuery();
                    myCmd13.Dispose();
                    // Options are filtered the same way as Companies, so only the options of
                    // myCompanyID survive.
                    SqlCeCommand myCmd14 = new SqlCeCommand("DELETE FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");");
                    myCmd14.Connection = myConnection;
                    myCmd14.ExecuteNonQuery();
                    myCmd14.Dispose();
                    // These three deletes repeat what resetJournalModifCE and clearJobsCE do, on
                    // this same connection.
                    SqlCeCommand myCmd15 = new SqlCeCommand("DELETE FROM Journal;");
                    myCmd15.Connection = myConnection;
                    myCmd15.ExecuteNonQuery();
                    myCmd15.Dispose();
                    SqlCeCommand myCmd16 = new SqlCeCommand("DELETE FROM JournalModif;");
                    myCmd16.Connection = myConnection;
                    myCmd16.ExecuteNonQuery();
                    myCmd16.Dispose();
                    SqlCeCommand myCmd17 = new SqlCeCommand("DELETE FROM Jobs;");
                    myCmd17.Connection = myConnection;
                    myCmd17.ExecuteNonQuery();
                    myCmd17.Dispose();
                }
            }
            catch (Exception myE)
            {
                error = myE.Message;
                TVT.AjouteDebug("resetDatabaseCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tickStop = (Environment.TickCount & Int32.MaxValue) - tickStart;
                TVT.AjouteDebug("resetDatabase: duration of SQL: " + tickStop.ToString() + "ms");
            }
        }

        /// <summary>
        /// Uses the connection's schema collection, filtered by TABLE_NAME, to report whether
        /// tblName exists. The connection must already be open, and exceptions from GetSchema reach
        /// the caller.
        /// </summary>
        public Boolean DoesTableExistCE(ref SqlCeConnection myConnection, string tblName) {
            Boolean result = false;
            // Restrictions parameter is a string[] value 
            // that is optional. 
            //If you can identify items (you know the name of 
            //your table), you can easily limit what you retrieve.
            //You could also use to get specific information 
            //about tables such as indicies, constraints or columns.
            string[] restrictions = new string[3] {
                null,   // TABLE_CATALOG 
                null,   // TABLE_SCHEMA
                tblName // TABLE_NAME
            };

            // The first two restriction slots are null, so only the table name narrows the result.
            // Any returned row counts as existing.
            System.Data.DataTable myTableSchema = myConnection.GetSchema("Tables",restrictions);
            if (myTableSchema.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            myTableSchema.Dispose();
            return result;
        }

        /// <summary>
        /// Runs a TOP 1 query on tblName and checks whether fldName is among the result's columns.
        /// The column list is filled even when the table has no rows. If the table does not exist,
        /// the query throws to the caller.
        /// </summary>
        public Boolean DoesFieldExistCE(ref SqlCeConnection myConnection, string tblName, string fldName)
        {
            Boolean result = false;
            // tblName is placed straight into the SQL text without brackets.
            string strSql = "Select TOP 1 * from " + tblName;

            System.Data.DataTable myTableSchema = new System.Data.DataTable();
            SqlCeDataAdapter myCmd = new SqlCeDataAdapter(strSql, myConnection);
            myCmd.Fill(myTableSchema);

            if (myTableSchema.Columns.IndexOf(fldName) == -1)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            myTableSchema.Dispose();
            return result;
        }

        /// <summary>
        /// Creates tableName with a single integer identity primary key, indexName, starting at 1
        /// and stepping by 1, unless a table of that name already exists. Other columns are added
        /// later with createFieldCE. Exceptions reach the caller.
        /// </summary>
        public void createTableCE(ref SqlCeConnection myConnection, String tableName, string indexName)
        {
            if (!DoesTableExistCE(ref myConnection, tableName))
            {
                SqlCeCommand myCmd = new SqlCeCommand("CREATE TABLE " + tableName + " (" + "[" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);");
                myCmd.Connection = myConnection;
                myCmd.ExecuteNonQuery();
                myCmd.Dispose();
            }
        }

        /// <summary>
        /// Adds fieldName with the SQL type text fieldType to tableName when DoesFieldExistCE does
        /// not find it. Any exception, including one thrown because the table is missing, is
        /// caught, stored in error and logged.
        /// </summary>
        public void createFieldCE(ref SqlCeConnection myConnection, String tableName, string fieldName, String fieldType)
        {
            try
            {
                if (!DoesFieldExistCE(ref myConnection, tableName, fieldName))
                {
                    // fieldType is inserted as given, so it must be a valid SQL Server Compact
                    // column type, such as a type name with its size.
                    SqlCeCommand myCmd = new SqlCeCommand("ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";");
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();

                }
            }
            catch (Exception myE)
            {
                error = myE.Message; 
                TVT.AjouteDebug(error);
            }
        }
    }
}
