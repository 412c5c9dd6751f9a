/*
 * Reads and writes dashboards, stored as rows of Applications, and their items, stored as rows of
 * ApplicationItems, plus a single insert into bookingElt, all through parameterized ADO.NET
 * commands. Most methods open their own SqlConnection and close and dispose it in finally: list
 * reads use myConnectionStringRead and writes use myConnectionString. TELREVEXBookingEltAddSQL and
 * TELREVEXDashboardDelete1SQL instead run on a connection the caller has already opened. Except in
 * TELREVEXDashboardDelete1SQL, exceptions are caught and their message is stored in the shared
 * error field, so callers must inspect error rather than expect a throw. Inserts read back the new
 * key with Select @@Identity on the same connection and write it into the caller's object.
 * Multi-statement methods run without a transaction, so a failure midway leaves earlier statements
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one bookingElt row on myConnection, which must already be open; the method
        /// neither opens nor closes it, so the caller owns its lifetime. company_ID comes from the
        /// argument, not from the object. On success the new identity is written into user.idBElt;
        /// on failure the message goes to error and the debug log, and idBElt keeps its previous
        /// value.
        /// </summary>
        public void TELREVEXBookingEltAddSQL(SqlConnection myConnection, TELREVEXBookingElt user, int company_ID)
        {
            try
            {
                // The column list and the VALUES list must keep the same order and count (23
                // each), and each placeholder needs a matching parameter below. The brackets quote
                // user, which is a T-SQL keyword.
                string querry = "INSERT INTO bookingElt ( " +
                    "company_ID, " +
                    "filename, " +
                    "mode, " +
                    "mode1, " +
                    "Description, " +
                    "nbreJours, " +
                    "nbreJours1, " +
                    "url, " +
                    "[user] , " +
                    "[password], " +
                    "logoID, " +
                    "logo, " +
                    "calendarNum, " +
                    "TELREVEXKeyID, " +
                    "TELREVEXKeyRoomListG, " +
                    "Flags1, " +
                    "Flags2, " +
                    "Param1, " +
                    "Param2, " +
                    "Param3, " +
                    "Param4, " +
                    "Param5, " +
                    "Param6 ) " +
                    "VALUES (" +
                    "@company_ID," +
                    "@filename," +
                    "@mode," +
                    "@mode1," +
                    "@Description," +
                    "@nbreJours," +
                    "@nbreJours1," +
                    "@url," +
                    "@user," +
                    "@password," +
                    "@logoID," +
                    "@logo," +
                    "@calendarNum," +
                    "@TELREVEXKeyID," +
                    "@TELREVEXKeyRoomListG," +
                    "@Flags1," +
                    "@Flags2," +
                    "@Param1," +
                    "@Param2," +
                    "@Param3," +
                    "@Param4," +
                    "@Param5," +
                    "@Param6" +
                    ");";
                SqlCommand cmd = new SqlCommand(querry);
                cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                // A null string is sent as an empty string, so these columns receive '' rather
                // than NULL; every string parameter in this file follows the same ?? "" pattern.
                // Size 255 is the declared parameter length.
                cmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename ?? "";
                cmd.Parameters.Add("@mode", SqlDbType.Int).Value = user.mode;
                cmd.Parameters.Add("@mode1", SqlDbType.Int).Value = user.mode1;
                // Size -1 declares the parameter as nvarchar(max), so long text is not cut to a
                // fixed length.
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.Description ?? "";
                cmd.Parameters.Add("@nbreJours", SqlDbType.Int).Value = user.nbreJours;
                cmd.Parameters.Add("@nbreJours1", SqlDbType.Int).Value = user.nbreJours1;
                cmd.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url ?? "";
                cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user ?? "";
                cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password ?? "";
                cmd.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                cmd.Parameters.Add("@calendarNum", SqlDbType.Int).Value = user.calendarNum;
                cmd.Parameters.Add("@TELREVEXKeyID", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyID ?? "";
                cmd.Parameters.Add("@TELREVEXKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyRoomListG ?? "";
                cmd.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                cmd.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // Param6 alone is declared with the legacy text type instead of nvarchar.
                cmd.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 ?? "";
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                // The same command and connection are reused, so @@Identity reports the last
                // identity value generated in this session, which the code takes as the key of the
                // row just inserted.
                querry = "Select @@Identity";
                cmd.CommandText = querry;
                // ExecuteScalar returns the identity as a decimal; Convert.ToInt32 narrows it to
                // the int key.
                user.idBElt = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();


            }
            catch (Exception x)
            {
                // No method in this file clears error, so it holds the most recent failure message
                // rather than the outcome of the last call.
                error = x.Message;
                AjouteDebugSQL("TELREVEXBookingEltAddSQL error: " +x.Message);
            }
        }

        //TELREVEXDashboardItem
        //*************************************************
        //TELREVEXDashboardItem List
        //*************************************************
        public List<TELREVEXDashboardItem> getTELREVEXDashboardItemListSQL(int dashboard)
        {
            // Always returned: an unknown dashboard yields an empty list, and after an exception
            // the list holds whatever rows were read before the failure.
            List<TELREVEXDashboardItem> TELREVEXDashboardItemList = new List<TELREVEXDashboardItem>();

            SqlConnection myConnection = null;


            try
            {
                // List reads use the read connection string; every write in this file uses
                // myConnectionString.
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The dashboard argument is matched against ApplicationItems.dashboard, which
                    // holds an Applications compteur, as the delete methods also assume. Rows come
                    // back sorted by order1, so list position follows the stored order value.
                    String querry = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=@dashboard) ORDER BY ApplicationItems.order1;";
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard;
                    SqlDataReader TELREVEXDashboardReader = cmd.ExecuteReader();
                    while (TELREVEXDashboardReader.Read())
                    {
                        TELREVEXDashboardItem TELREVEXDashboard = new TELREVEXDashboardItem();
                        // A field is set only when its column is non-NULL, so a NULL leaves the
                        // default of a new TELREVEXDashboardItem. Because SELECT * is read by
                        // ordinal, this mapping depends on the table's column order: 0 compteur, 1
                        // dashboard, 2 type, 3 mid, 4 order, 5 name, 6 to 10 Param1 to Param5; a
                        // column added in the middle would shift every later index.
                        if (!TELREVEXDashboardReader.IsDBNull(0)) TELREVEXDashboard.compteur = TELREVEXDashboardReader.GetInt32(0);
                        if (!TELREVEXDashboardReader.IsDBNull(1)) TELREVEXDashboard.dashboard = TELREVEXDashboardReader.GetInt32(1);
                        if (!TELREVEXDashboardReader.IsDBNull(2)) TELREVEXDashboard.type = TELREVEXDashboardReader.GetInt32(2);
                        if (!TELREVEXDashboardReader.IsDBNull(3)) TELREVEXDashboard.mid = TELREVEXDashboardReader.GetInt32(3);
                        if (!TELREVEXDashboardReader.IsDBNull(4)) TELREVEXDashboard.order = TELREVEXDashboardReader.GetInt32(4);
                        if (!TELREVEXDashboardReader.IsDBNull(5)) TELREVEXDashboard.name = TELREVEXDashboardReader.GetString(5);
                        if (!TELREVEXDashboardReader.IsDBNull(6)) TELREVEXDashboard.Param1 = TELREVEXDashboardReader.GetString(6);
                        if (!TELREVEXDashboardReader.IsDBNull(7)) TELREVEXDashboard.Param2 = TELREVEXDashboardReader.GetString(7);
                        if (!TELREVEXDashboardReader.IsDBNull(8)) TELREVEXDashboard.Param3 = TELREVEXDashboardReader.GetString(8);
                        if (!TELREVEXDashboardReader.IsDBNull(9)) TELREVEXDashboard.Param4 = TELREVEXDashboardReader.GetString(9);
                        if (!TELREVEXDashboardReader.IsDBNull(10)) TELREVEXDashboard.Param5 = TELREVEXDashboardReader.GetString(10);

                        TELREVEXDashboardItemList.Add(TELREVEXDashboard);
                    }
                    TELREVEXDashboardReader.Close();
                    TELREVEXDashboardReader.Dispose();
                    cmd.Dispose();
                }

            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL("getTELREVEXDashboardList: error=" + error);
            }
            finally
            {
                // Runs on success and on failure; the connection is closed only if it is open and
                // is always disposed, so a failed Open still releases the object.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return TELREVEXDashboardItemList;
        }

        //*************************************************
        //TELREVEXDashboardItem Update
        //*************************************************
        public void TELREVEXDashboardItemsUpdateSQL(TELREVEXDashboardItem user)
        {

            // Updates the ApplicationItems row whose Compteur equals user.compteur. A compteur of
            // 0, or one not in the table, matches no row and the call changes nothing without
            // raising an error. dashboard is not in the SET list, so this method cannot move an
            // item to another dashboard.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String querry = "UPDATE ApplicationItems SET " +
                        "ApplicationItems.[name]=@name," +
                        "ApplicationItems.[type1]=@type1," +
                        "ApplicationItems.[mid]=@mid," +
                        "ApplicationItems.[order1]=@order1," +
                        "ApplicationItems.[Param1]=@Param1," +
                        "ApplicationItems.[Param2]=@Param2," +
                        "ApplicationItems.[Param3]=@Param3," +
                        "ApplicationItems.[Param4]=@Param4," +
                        "ApplicationItems.[Param5]=@Param5 " +
                        "WHERE ((ApplicationItems.Compteur)=@compteur);";
                    // Logs only the SQL text with its placeholders; parameter values do not appear
                    // in the log.
                    AjouteDebugSQL("TELREVEXDashboardItemUpdate:"+querry);
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    // The object's type and order fields are written to the columns type1 and
                    // order1.
                    cmd.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    cmd.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL("TELREVEXDashboardUpdate error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves a whole edited dashboard on one connection. Each entry of ldi with compteur 0 is
        /// inserted and receives its new key, every other entry updates the row with that compteur,
        /// and then every entry of ldiD is deleted by compteur. For example, ldi = [{compteur 0},
        /// {compteur 12}] and ldiD = [{compteur 7}] inserts the first item and writes its key back
        /// into it, updates row 12, deletes row 7 and returns true. The result is true only if at
        /// least one insert ran, so a call with only updates and deletes returns false.
        /// </summary>
        public bool TELREVEXDashboardItemsUpdateAllSQL(TELREVEXDashboard dashboard)
        {

            SqlConnection myConnection = null;
            bool nb = false;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldi[i];
                            // compteur 0 marks an item not yet stored; once inserted it carries
                            // its new key, so passing the same object again updates it instead of
                            // inserting a duplicate.
                            if (user.compteur == 0)
                            {
                                String querry = "INSERT INTO ApplicationItems ( " +
                                "[dashboard]," +
                                "[type1]," +
                                "[mid]," +
                                "[order1]," +
                                "[name]," +
                                "[Param1]," +
                                "[Param2]," +
                                "[Param3]," +
                                "[Param4]," +
                                "[Param5]) " +
                                "VALUES (" +
                                "@dashboard," +
                                "@type1," +
                                "@mid," +
                                "@order1," +
                                "@name," +
                                "@Param1," +
                                "@Param2," +
                                "@Param3," +
                                "@Param4," +
                                "@Param5);";
                                SqlCommand cmd = new SqlCommand(querry);
                                // Unlike the update branch, the insert writes the dashboard column
                                // from the item itself, so a new item must already carry its
                                // dashboard's compteur.
                                cmd.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                                cmd.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                                cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                cmd.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                querry = "Select @@Identity";
                                cmd.CommandText = querry;
                                user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                                cmd.Dispose();
                                // Once set, nb stays true even if a later statement throws,
                                // because the catch does not reset it.
                                nb = true;
                            }
                            else
                            {
                                String querry = "UPDATE ApplicationItems SET " +
                                    "ApplicationItems.[name]=@name," +
                                    "ApplicationItems.[type1]=@type1," +
                                    "ApplicationItems.[mid]=@mid," +
                                    "ApplicationItems.[order1]=@order1," +
                                    "ApplicationItems.[Param1]=@Param1," +
                                    "ApplicationItems.[Param2]=@Param2," +
                                    "ApplicationItems.[Param3]=@Param3," +
                                    "ApplicationItems.[Param4]=@Param4," +
                                    "ApplicationItems.[Param5]=@Param5 " +
                                    "WHERE ((ApplicationItems.Compteur)=@compteur);";
                                AjouteDebugSQL("TELREVEXDashboardItemUpdate:" + querry);
                                SqlCommand cmd = new SqlCommand(querry);
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                                cmd.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                                cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                                cmd.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                                cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();

                            }

                        }
                    }

                    // Deletions run after all inserts and updates, so an item object placed in
                    // both ldi and ldiD is first saved and then removed.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldiD[i];
                            //Supprimer 
                            String querry = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=@compteur));";
                            SqlCommand cmd = new SqlCommand(querry);
                            cmd.Connection = myConnection;
                            // Only compteur identifies the row, so an ldiD entry with compteur 0
                            // deletes nothing.
                            cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }

                }
            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL("TELREVEXDashboardItemsUpdateAllCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return nb;
        }

        //*************************************************
        //TELREVEXDashboardItem Delete
        //*************************************************
        public void TELREVEXDashboardItemDeleteSQL(int id)
        {
            // Deletes the single ApplicationItems row whose compteur equals id; an unknown id
            // deletes nothing. A failure only sets error and writes no log entry.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String querry = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=@id));";
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

            }
            catch (Exception x)
            {
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every item whose dashboard column equals dashboard.compteur, but keeps the
        /// Applications row itself. Only compteur is read from the argument, and a null argument
        /// throws inside the try and ends up in error.
        /// </summary>
        public void TELREVEXDashboardItemDeleteAllSQL(TELREVEXDashboard dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String querry = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=@dashboard));";
            		SqlCommand cmd = new SqlCommand(querry);
            		cmd.Connection = myConnection;
                    cmd.Parameters.Add("@dashboard", SqlDbType.Int).Value = dashboard.compteur;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

            }
            catch (Exception x)
            {
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        //*************************************************
        //TELREVEXDashboardItem Add
        //*************************************************
        public void TELREVEXDashboardItemAddSQL(TELREVEXDashboardItem user)
        {
            // Inserts one item, taking its dashboard from user.dashboard, and writes the new key
            // into user.compteur so the same object can later be passed to the update method.
            // compteur is not checked first, so calling this twice with one object inserts two
            // rows.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String querry = "INSERT INTO ApplicationItems ( " +
                    "[dashboard]," +
                    "[type1]," +
                    "[mid]," +
                    "[order1]," +
                    "[name]," +
                    "[Param1]," +
                    "[Param2]," +
                    "[Param3]," +
                    "[Param4]," +
                    "[Param5]) " +
                    "VALUES (" +
                    "@dashboard," +
                    "@type1," +
                    "@mid," +
                    "@order1," +
                    "@name," +
                    "@Param1," +
                    "@Param2," +
                    "@Param3," +
                    "@Param4," +
                    "@Param5);";
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                    cmd.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                    cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                    cmd.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    querry = "Select @@Identity";
                    cmd.CommandText = querry;
                    // The caller's object is changed in place; the method returns nothing else.
                    user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();
                }
            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL("TELREVEXDashboardAdd: error:"+error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts every entry of dashboard.ldi without checking compteur and overwrites each
        /// entry's compteur with its new key. Each row takes its dashboard from the item, not from
        /// dashboard.compteur. ldi has no null check here, so a null list throws and is caught into
        /// error, which is not logged. A failed insert stops the loop: earlier items are stored
        /// with keys set, and later ones are untouched.
        /// </summary>
        public void TELREVEXDashboardItemAddAllSQL(TELREVEXDashboard dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TELREVEXDashboardItem user = dashboard.ldi[i];
                        String querry = "INSERT INTO ApplicationItems ( " +
                        "[dashboard]," +
                        "[type1]," +
                        "[mid]," +
                        "[order1]," +
                        "[name]," +
                        "[Param1]," +
                        "[Param2]," +
                        "[Param3]," +
                        "[Param4]," +
                        "[Param5]) " +
                        "VALUES (" +
                        "@dashboard," +
                        "@type1," +
                        "@mid," +
                        "@order1," +
                        "@name," +
                        "@Param1," +
                        "@Param2," +
                        "@Param3," +
                        "@Param4," +
                        "@Param5);";
                        SqlCommand cmd = new SqlCommand(querry);
                        cmd.Parameters.Add("@dashboard", SqlDbType.Int).Value = user.dashboard;
                        cmd.Parameters.Add("@type1", SqlDbType.Int).Value = user.type;
                        cmd.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                        cmd.Parameters.Add("@order1", SqlDbType.Int).Value = user.order;
                        cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                        cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                        cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                        cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                        cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                        cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                        cmd.Connection = myConnection;
                        cmd.ExecuteNonQuery();
                        querry = "Select @@Identity";
                        cmd.CommandText = querry;
                        // id devient compteur
                        user.compteur = Convert.ToInt32(cmd.ExecuteScalar());
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception x)
            {
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        //*************************************************
        //TELREVEXDashboard List
        //*************************************************
        public List<TELREVEXDashboard> getTELREVEXDashboardListSQL(int company_ID)
        {
            // Returns the company's dashboards sorted by name, and makes sure a company never gets
            // an empty list from a successful call. When the read finds no rows, the method
            // inserts a default "Master Level" dashboard (level 0, dirType 1) and returns it as
            // the only entry. On failure it returns the rows read so far, and the default is not
            // created.
            List<TELREVEXDashboard> TELREVEXDashboardList = new List<TELREVEXDashboard>();

            SqlConnection myConnection = null;


            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String querry = "SELECT * FROM Applications WHERE ((Applications.company_ID)=@company_ID) ORDER BY Applications.name;";
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    SqlDataReader TELREVEXDashboardReader = cmd.ExecuteReader();
                    while (TELREVEXDashboardReader.Read())
                    {
                        TELREVEXDashboard TELREVEXDashboard = new TELREVEXDashboard();
                        // Read by ordinal under SELECT *, so indexes 0 to 10 follow the
                        // Applications column order, with dirType at 10 after Param5. NULL columns
                        // keep the defaults of a new TELREVEXDashboard.
                        if (!TELREVEXDashboardReader.IsDBNull(0)) TELREVEXDashboard.compteur = TELREVEXDashboardReader.GetInt32(0);
                        if (!TELREVEXDashboardReader.IsDBNull(1)) TELREVEXDashboard.company_ID = TELREVEXDashboardReader.GetInt32(1);
                        if (!TELREVEXDashboardReader.IsDBNull(2)) TELREVEXDashboard.name = TELREVEXDashboardReader.GetString(2);
                        if (!TELREVEXDashboardReader.IsDBNull(3)) TELREVEXDashboard.Bdds = TELREVEXDashboardReader.GetString(3);
                        if (!TELREVEXDashboardReader.IsDBNull(4)) TELREVEXDashboard.level = TELREVEXDashboardReader.GetInt32(4);
                        if (!TELREVEXDashboardReader.IsDBNull(5)) TELREVEXDashboard.Param1 = TELREVEXDashboardReader.GetString(5);
                        if (!TELREVEXDashboardReader.IsDBNull(6)) TELREVEXDashboard.Param2 = TELREVEXDashboardReader.GetString(6);
                        if (!TELREVEXDashboardReader.IsDBNull(7)) TELREVEXDashboard.Param3 = TELREVEXDashboardReader.GetString(7);
                        if (!TELREVEXDashboardReader.IsDBNull(8)) TELREVEXDashboard.Param4 = TELREVEXDashboardReader.GetString(8);
                        if (!TELREVEXDashboardReader.IsDBNull(9)) TELREVEXDashboard.Param5 = TELREVEXDashboardReader.GetString(9);
                        if (!TELREVEXDashboardReader.IsDBNull(10)) TELREVEXDashboard.dirType = TELREVEXDashboardReader.GetInt32(10);

                        TELREVEXDashboardList.Add(TELREVEXDashboard);
                    }
                    TELREVEXDashboardReader.Close();
                    TELREVEXDashboardReader.Dispose();
                    cmd.Dispose();
                    // For example, company 42 with no Applications rows gets one INSERT of name
                    // "Master Level", level 0, dirType 1 and company_ID 42, and the returned list
                    // holds that one object with its new compteur.
                    if (TELREVEXDashboardList.Count == 0)
                    {

                        // The read connection is closed and replaced by one on the write
                        // connection string. Reassigning myConnection lets the finally block close
                        // whichever connection is open last.
                        if (myConnection.State == ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();

                        myConnection = new SqlConnection(this.myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            String querry1 = "INSERT INTO Applications ( " +
                                "[name]," +
                                "[level]," +
                                "[dirType]," +
                                "[company_ID]) " +
                            "VALUES (" +
                                "@name," +
                                "@level," +
                                "@dirType," +
                                "@company_ID);";
                            SqlCommand cmd1 = new SqlCommand(querry1);
                            cmd1.Parameters.Add("@name", SqlDbType.NVarChar, -1).Value = "Master Level";
                            cmd1.Parameters.Add("@level", SqlDbType.Int).Value = 0;
                            cmd1.Parameters.Add("@dirType", SqlDbType.Int).Value = 1;
                            cmd1.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                            cmd1.Connection = myConnection;
                            cmd1.ExecuteNonQuery();
                            // As in the other inserts, the same command fetches @@Identity on this
                            // connection to learn the new compteur.
                            querry1 = "Select @@Identity";
                            cmd1.CommandText = querry1;
                            // The returned object is built from the inserted values rather than
                            // read back, so Bdds and Param1 to Param5 keep their defaults.
                            TELREVEXDashboard TELREVEXDashboard = new TELREVEXDashboard();
                            TELREVEXDashboard.compteur = Convert.ToInt32(cmd1.ExecuteScalar());
                            TELREVEXDashboard.level = 0;
                            TELREVEXDashboard.dirType = 1;
                            TELREVEXDashboard.name = "Master Level";
                            TELREVEXDashboard.company_ID = company_ID;
                            TELREVEXDashboardList.Add(TELREVEXDashboard);
                            cmd1.Dispose();
                        }

                    }
                }

            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return TELREVEXDashboardList;
        }

        //*************************************************
        //TELREVEXDashboard Update
        //*************************************************
        public void TELREVEXDashboardUpdateSQL(TELREVEXDashboard user)
        {
            // Updates the Applications row matched by user.compteur; company_ID is not in the SET
            // list, so a dashboard cannot change company through this method. This log line
            // records Param2 before any database work, so it appears even when the update fails.
            AjouteDebugSQL("TELREVEXDashboardUpdate user.Param2="+user.Param2);

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String querry = "UPDATE Applications SET " +
                        "Applications.[name]=@name," +
                        "Applications.[Bdds]=@Bdds," +
                        "Applications.[Level]=@Level," +
                        "Applications.[dirType]=@dirType," +
                        "Applications.[Param1]=@Param1," +
                        "Applications.[Param2]=@Param2," +
                        "Applications.[Param3]=@Param3," +
                        "Applications.[Param4]=@Param4," +
                        "Applications.[Param5]=@Param5 " +
                        "WHERE ((Applications.Compteur)=@compteur);";
                    AjouteDebugSQL("TELREVEXDashboardUpdate:"+querry);
                    SqlCommand cmd = new SqlCommand(querry);
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    cmd.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds ?? "";
                    // The delete path treats level as the compteur of the parent dashboard, so
                    // changing it changes which dashboard's recursive delete will reach this one.
                    cmd.Parameters.Add("@Level", SqlDbType.Int).Value = user.level;
                    cmd.Parameters.Add("@dirType", SqlDbType.Int).Value = user.dirType;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception x)
            {
                error = x.Message;
                AjouteDebugSQL("TELREVEXDashboardUpdate: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        //*************************************************
        //TELREVEXDashboard Delete
        //*************************************************
        public void TELREVEXDashboardDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            // Deletes dashboard id and its items on a connection the caller has opened, without a
            // catch, so any exception reaches the caller. When dirType is 1, it first finds every
            // Applications row whose level equals id and recurses into each with the same dirType,
            // removing the whole subtree depth-first. For example, id 5 with children 8 and 9,
            // where 9 has child 12, deletes rows in the order 8, 12, 9, 5. With any other dirType,
            // only id's items and its row are removed, and rows whose level is id remain.
            if (dirType == 1)
            {
                List<int> ListT = new List<int>();
                //Chercher les enfants puis supprimer config
                String querry = "SELECT * FROM Applications WHERE ((Applications.level)=@id);";
                SqlCommand cmd = new SqlCommand(querry);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                // Child keys are collected and the reader is closed before recursing, because the
                // nested commands run on this same connection, and without MARS a connection
                // allows only one open data reader at a time.
                SqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    int c = 0;
                    if (!rdr.IsDBNull(0)) c = rdr.GetInt32(0);
                    // A NULL or zero compteur is skipped, so the recursion never runs for id 0,
                    // the level given to the Master Level dashboard.
                    if (c != 0) ListT.Add(c);
                }
                rdr.Close();
                rdr.Dispose();
                cmd.Dispose();
                for (int i = 0; i < ListT.Count; i++)
                {
                    TELREVEXDashboardDelete1SQL(ref myConnection, ListT[i], dirType);
                }
            }
            {
                // A dashboard's items are deleted before its Applications row, and only after all
                // of its children have been handled.
                String querry = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=@id));";
                SqlCommand cmd = new SqlCommand(querry);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            {
                String querry = "DELETE FROM Applications WHERE (((Applications.Compteur)=@id));";
                SqlCommand cmd = new SqlCommand(querry);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }

        }

        /// <summary>
        /// Opens a write connection for the recursive delete and closes it in finally. Any
        /// exception from any depth of the recursion is caught here into error without a log entry.
        /// Deletions completed before the failure remain, since no transaction wraps them.
        /// </summary>
        public void TELREVEXDashboardDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    TELREVEXDashboardDelete1SQL(ref myConnection, id, dirType);
                }
            }
            catch (Exception x)
            {
                error = x.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

    }
}
