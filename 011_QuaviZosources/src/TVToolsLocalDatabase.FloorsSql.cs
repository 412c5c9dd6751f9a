/*
 * Reads and writes building floors, building rooms and database keywords in SQL Server through
 * ADO.NET, turning reader rows into Floor and masterDBKeywords objects and object fields into
 * INSERT, UPDATE and DELETE statements. Methods that take no connection open their own, using
 * myConnectionStringRead for SELECTs and myConnectionString for writes, and close and dispose it
 * in a finally block. Overloads that take a SqlConnection expect the caller to have opened it and
 * leave it open, so one connection can be reused across several calls. No method throws to its
 * caller: each catch stores the exception message in the shared error field and writes it to the
 * log through AjouteDebugSQL, so callers must check error or the returned data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    /// <summary>
    /// class to access the TVTools database
    /// </summary>
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// ajoute les salles d'un bâtiment
        /// </summary>
        /// <param name="site">le bâtiment</param>
        public void RoomAddAllSQL(SqlConnection myConnection, Batiment site)
        {
            // One try surrounds the whole loop, so an exception on one room ends the method there:
            // rooms already inserted stay in the table and have their id set, and later rooms are
            // neither inserted nor given an id, though rooms before the failing one have already
            // had site and modifs set.
            try
            {
                // Works on the caller's open connection, which it never closes, so the caller owns
                // the connection and its lifetime.
                for (int i = 0; i < site.Rooms.Count; i++)
                {
                    Room user = site.Rooms[i];

                    // Each room is tied to the building's id and has modifs cleared before the
                    // name test, so rooms with an empty name are updated in memory even though no
                    // row is written for them.
                    user.site = site.id;
                    user.modifs = false;
                    // A room whose name is exactly the empty string is skipped and keeps its
                    // current id.
                    if (user.name != "")
                    {
                        // ajoute plan
                        string mySQL = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]" +
                            ",[Param6]" +
                              ",[lastModifiedEvent]) VALUES (";
                        // Numeric values such as the site id, type, capacity, flags, logoID, mid
                        // and order are written into the statement as quoted literals, so SQL
                        // Server converts the text to the column type; text and date values go
                        // through the parameters added below.
                        mySQL += "'" + site.id.ToString() + "',";
                        mySQL += "@name,";
                        mySQL += "@Description,";
                        mySQL += "@calendarName,";
                        mySQL += "@signageName,";
                        mySQL += "@calendarID,";
                        mySQL += "@user,";
                        mySQL += "@password,";
                        mySQL += "'" + user.type.ToString() + "',";
                        mySQL += "'" + user.capacity.ToString() + "',";
                        mySQL += "@lastStat,";
                        mySQL += "'" + user.Flags1.ToString() + "',";
                        mySQL += "'" + user.Flags2.ToString() + "',";
                        mySQL += "'" + user.logoID.ToString() + "',";
                        mySQL += "@logo,";
                        mySQL += "'" + user.mid.ToString() + "',";
                        mySQL += "'" + user.order.ToString() + "',";
                        mySQL += "@Param1,";
                        mySQL += "@Param2,";
                        mySQL += "@Param3,";
                        mySQL += "@Param4,";
                        mySQL += "@Param5,";
                        mySQL += "@Param6,";
                        // lastModifiedEvent is set from the local server clock at insert time and
                        // not from any field of the room.
                        mySQL += "@maDate);";

                        SqlCommand myCommand = new SqlCommand(mySQL);
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                        myCommand.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarName;
                        myCommand.Parameters.Add("@signageName", System.Data.SqlDbType.NVarChar, 255).Value = user.signageName;
                        myCommand.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarId;
                        myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user;
                        myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password;
                        myCommand.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                        // Param6 is bound as a Text parameter, and a null Param6 is sent as an
                        // empty string.
                        myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";

                        myCommand.Parameters.Add("@lastStat", System.Data.SqlDbType.DateTime).Value = user.lastStat;

                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // Reuses the same command and connection for the identity query so that
                        // @@Identity is read in the same session as the INSERT just run. For
                        // example, if the INSERT creates row 42, the room's id becomes 42.
                        mySQL = "Select @@Identity";
                        myCommand.CommandText = mySQL;
                        user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }


            }
            catch (Exception myException)
            {
                // Keeps only the message in the shared error field, overwriting any earlier value.
                error = myException.Message;
                AjouteDebugSQL("RoomAddAllSQL error : " + myException.Message);
            }
        }
        #region Floor

        /// <summary>
        /// Returns the floors of building site ordered by name when mode is 0; with any other mode,
        /// site is matched against compteur, the key the update and delete methods match against
        /// Floor.id, so at most the one floor with that key comes back. For example,
        /// getFloorsSQL(3, 0) lists every floor whose idBat is 3, while getFloorsSQL(3, 1) returns
        /// the floor whose compteur is 3.
        /// </summary>
        public List<Floor> getFloorsSQL(int site, int mode)
        {
            // The list is created before the try, so on any failure the caller gets an empty or
            // partly filled list rather than null.
            List<Floor> myUsers = new List<Floor>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL;
                    if (mode == 0)
                    {
                        // The integer is concatenated into the statement; being an int it can only
                        // produce digits and an optional minus sign.
                        mySQL = "SELECT * FROM Floors WHERE ((Floors.idBat)=" + site.ToString() + ") ORDER BY Floors.name;";
                    }
                    else
                    {
                        mySQL = "SELECT * FROM Floors WHERE ((Floors.compteur)=" + site.ToString() + ");";
                    }

                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;

                    SqlDataReader myReader = myCommand.ExecuteReader();


                    // Columns are read by position from SELECT *, so the mapping below depends on
                    // the Floors table's column order: id, idBat, name, description, order,
                    // planID, planName, Param1 to Param5, planName2, planID2, planMask, planID3,
                    // lastModified. A NULL column leaves the Floor's default value in place.
                    while (myReader.Read())
                    {
                        Floor myUser = new Floor();

                        if (!myReader.IsDBNull(0))
                        {
                            myUser.id = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            myUser.idBat = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            myUser.name = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            myUser.description = myReader.GetString(3);
                        }
                        if (!myReader.IsDBNull(4))
                        {
                            myUser.order = myReader.GetInt32(4);
                        }
                        if (!myReader.IsDBNull(5))
                        {
                            myUser.planID = myReader.GetInt32(5);
                        }
                        if (!myReader.IsDBNull(6))
                        {
                            myUser.planName = myReader.GetString(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            myUser.Param1 = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            myUser.Param2 = myReader.GetString(8);
                        }
                        if (!myReader.IsDBNull(9))
                        {
                            myUser.Param3 = myReader.GetString(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            myUser.Param4 = myReader.GetString(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            myUser.Param5 = myReader.GetString(11);
                        }
                        if (!myReader.IsDBNull(12))
                        {
                            myUser.planName2 = myReader.GetString(12);
                        }
                        if (!myReader.IsDBNull(13))
                        {
                            myUser.planID2 = myReader.GetInt32(13);
                        }
                        if (!myReader.IsDBNull(14))
                        {
                            myUser.planMask = myReader.GetString(14);
                        }
                        if (!myReader.IsDBNull(15))
                        {
                            myUser.planID3 = myReader.GetInt32(15);
                        }
                        if (!myReader.IsDBNull(16))
                        {
                            myUser.lastModified = myReader.GetDateTime(16);
                        }
                        myUsers.Add(myUser);
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("getFloorsSQL: error=" + error);
            }
            finally
            {
                // Runs on both success and failure, so the connection opened above is closed and
                // disposed even when a read fails.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

            return myUsers;
        }
        /// <summary>
        /// Sets lastModified to the current server time for the floor whose compteur equals id; no
        /// other column is changed and idUser does not appear in the statement.
        /// </summary>
        public void updateLastModifFloorSQL(int id, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // modifie la date
                    string mySQL = "UPDATE Floors SET lastModified=@lastModified WHERE ((Floors.[compteur])=" + id.ToString() + ");";

                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    // The statement text is logged before it runs, so the log shows the targeted
                    // key even when execution then fails.
                    AjouteDebugSQL("updateLastModifFloorSQL:" + mySQL);
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    return;
                }

            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("updateLastModifFloorSQL error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Opens a write connection and hands it to the overload taking a connection, which builds
        /// and runs the UPDATE. That overload catches its own errors, so this catch only sees
        /// failures to create or open the connection.
        /// </summary>
        public void FloorUpdateSQL(Floor user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    FloorUpdateSQL(myConnection, user);
                }
                return;
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Inserts one floor on its own write connection and, unlike FloorAddSQL, does not read
        /// back the new identity, so the Floor's id is left unchanged after the call.
        /// </summary>
        public void FloorInsertSQL(Floor user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();


                    // The empty-name test comes after the connection is opened; returning here
                    // still runs the finally block, which closes and disposes that connection.
                    if (user.name == "")
                    {
                        return;
                    }

                    string mySQL = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // idBat, order and the three plan ids are written as quoted literals that SQL
                    // Server converts, while names, mask, description and Param1 to Param5 go
                    // through sized NVarChar parameters.
                    mySQL = mySQL + "'" + user.idBat.ToString() + "',";
                    mySQL = mySQL + "@name,";
                    mySQL += "@description,";
                    mySQL = mySQL + "'" + user.order.ToString() + "',";
                    mySQL = mySQL + "'" + user.planID.ToString() + "',";
                    mySQL = mySQL + "'" + user.planID2.ToString() + "',";
                    mySQL = mySQL + "'" + user.planID3.ToString() + "',";
                    mySQL += "@planName,";
                    mySQL += "@planName2,";
                    mySQL += "@planMask,";
                    mySQL += "@lastModified,";
                    mySQL += "@Param1,";
                    mySQL += "@Param2,";
                    mySQL += "@Param3,";
                    mySQL += "@Param4,";
                    mySQL += "@Param5);";

                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;

                    myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                    // lastModified is stamped with the current time on insert, whatever the Floor
                    // object holds.
                    myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                    myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                }
                return;
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Overwrites name, description, order, the three plan ids, both plan names, planMask and
        /// Param1 to Param5 of the row whose compteur equals user.id, and sets lastModified to now.
        /// idBat is not in the SET list, so a floor cannot be moved to another building through
        /// this method. The caller's connection must already be open and is left open.
        /// </summary>
        public void FloorUpdateSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                string mySQL = "UPDATE Floors SET Floors.[name]=@name";
                mySQL += ",Floors.[description]=@Description";
                mySQL = mySQL + ",Floors.[order]='" + user.order.ToString() + "'";
                mySQL = mySQL + ",Floors.[planID]='" + user.planID.ToString() + "'";
                mySQL = mySQL + ",Floors.[planID2]='" + user.planID2.ToString() + "'";
                mySQL = mySQL + ",Floors.[planID3]='" + user.planID3.ToString() + "'";
                mySQL += ",Floors.[planName]=@planName";
                mySQL += ",Floors.[lastModified]=@lastModified";
                mySQL += ",Floors.[Param1]=@Param1";
                mySQL += ",Floors.[Param2]=@Param2";
                mySQL += ",Floors.[Param3]=@Param3";
                mySQL += ",Floors.[Param4]=@Param4";
                mySQL += ",Floors.[Param5]=@Param5";
                mySQL += ",Floors.[planName2]=@planName2";
                mySQL += ",Floors.[planMask]=@planMask";
                // If no row has compteur equal to user.id, the UPDATE affects nothing and no error
                // is recorded.
                mySQL = mySQL + " WHERE ((Floors.compteur)=" + user.id.ToString() + ");";
                // The statement is logged with parameter placeholders, not values.
                AjouteDebugSQL("FloorsUpdateSQL:" + mySQL);
                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorsUpdateSQL error:" + error);
            }


        }

        /// <summary>
        /// Opens a write connection and passes it to the overload that deletes by compteur; errors
        /// in that overload are caught and logged there, so this catch covers only opening the
        /// connection.
        /// </summary>
        public void FloorDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    FloorDeleteSQL(myConnection, id);
                }
                return;
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Deletes the single floor whose compteur equals id on the caller's open connection. Rooms
        /// belonging to that floor are not touched by this statement.
        /// </summary>
        public void FloorDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string mySQL = "DELETE FROM Floors WHERE (((Floors.compteur)=" + id.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(mySQL); myCommand.Connection = myConnection;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorDeleteSQL: duration of SQL: " + myex.Message);
            }

        }
        /// <summary>
        /// Deletes every floor whose idBat equals id, that is all floors of one building, on the
        /// caller's open connection; a building with no floors simply deletes nothing.
        /// </summary>
        public void FloorDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string mySQL = "DELETE FROM Floors WHERE (((Floors.idBat)=" + id.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorDeleteAllSQL error:" + myex.Message);
            }


        }

        /// <summary>
        /// Inserts one floor on the caller's open connection and then reads the generated identity
        /// back into user.id, so the caller can use the new key right away. A floor whose name is
        /// exactly empty is skipped and its id stays as it was.
        /// </summary>
        public void FloorAddSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                if (user.name == "")
                {
                    return;
                }


                string mySQL = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                mySQL = mySQL + "'" + user.idBat.ToString() + "',";
                mySQL = mySQL + "@name,";
                mySQL += "@description,";
                mySQL = mySQL + "'" + user.order.ToString() + "',";
                mySQL = mySQL + "'" + user.planID.ToString() + "',";
                mySQL = mySQL + "'" + user.planID2.ToString() + "',";
                mySQL = mySQL + "'" + user.planID3.ToString() + "',";
                mySQL += "@planName,";
                mySQL += "@planName2,";
                mySQL += "@planMask,";
                mySQL += "@lastModified,";
                mySQL += "@Param1,";
                mySQL += "@Param2,";
                mySQL += "@Param3,";
                mySQL += "@Param4,";
                mySQL += "@Param5);";

                SqlCommand myCommand = new SqlCommand(mySQL);
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // The identity query runs on the same command and connection as the INSERT,
                // keeping it in the same session; if the INSERT threw, control is already in the
                // catch and user.id is not changed.
                mySQL = "Select @@Identity";
                myCommand.CommandText = mySQL;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());


                myCommand.Dispose();
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("FloorAddSQL: error:" + error);
            }

        }
        #endregion
        #region masterDBKeywords

        /// <summary>
        /// Returns every masterDBKeywords row whose dbKeyword equals the given text, each mapped by
        /// position to id, databaseID and dbKeyword; on failure the list is empty or partly filled
        /// and the message is in error.
        /// </summary>
        public List<masterDBKeywords> getmasterDBKeywordsSQL(string dbKeyword)
        {
            List<masterDBKeywords> myUsers = new List<masterDBKeywords>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string mySQL;

                    mySQL = "SELECT * FROM masterDBKeywords WHERE (masterDBKeywords.dbKeyword=@email);";

                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Connection = myConnection;
                    // The keyword is bound as an NVarChar parameter of size 50 named @email,
                    // matching the placeholder in the statement above.
                    myCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = dbKeyword;

                    SqlDataReader myReader = myCommand.ExecuteReader();


                    // Columns are read by position, so the table must keep id, databaseID and
                    // dbKeyword as its first three columns; NULL columns leave the object's
                    // defaults.
                    while (myReader.Read())
                    {
                        masterDBKeywords myUser = new masterDBKeywords();

                        if (!myReader.IsDBNull(0))
                        {
                            myUser.id = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            myUser.databaseID = myReader.GetInt32(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            myUser.dbKeyword = myReader.GetString(2);
                        }
                        myUsers.Add(myUser);
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("getmasterDBKeywordsSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

            return myUsers;
        }
        /// <summary>
        /// Inserts one keyword row linking dbKeyword to databaseID on its own write connection; the
        /// generated id is not read back. An empty keyword is skipped after the connection has been
        /// opened, and the finally block still closes it.
        /// </summary>
        public void masterDBKeywordsInsertSQL(masterDBKeywords user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();


                    if (user.dbKeyword == "")
                    {
                        return;
                    }

                    string mySQL = "INSERT INTO masterDBKeywords([databaseID],[dbKeyword]) VALUES (";
                    // databaseID is written as a quoted literal that SQL Server converts to the
                    // column type, while the keyword goes through an NVarChar(255) parameter.
                    mySQL = mySQL + "'" + user.databaseID.ToString() + "',";
                    mySQL = mySQL + "@dbKeyword);";

                    SqlCommand myCommand = new SqlCommand(mySQL);
                    myCommand.Parameters.Add("@dbKeyword", System.Data.SqlDbType.NVarChar, 255).Value = user.dbKeyword;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                }
                return;
            }
            catch (Exception myex)
            {
                error = myex.Message;

                AjouteDebugSQL("masterDBKeywordsInsertSQL: error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Opens a write connection and passes id to the overload that deletes by databaseID;
        /// errors there are caught and logged inside that overload, so this catch covers only
        /// connection failures.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    masterDBKeywordsDeleteSQL(myConnection, id);
                }
                return;
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: error:" + error);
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
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// The id is matched against databaseID rather than the row's own id, so one call removes
        /// every keyword attached to that database. For example, passing 7 deletes all rows whose
        /// databaseID is 7.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string mySQL = "DELETE FROM masterDBKeywords WHERE (masterDBKeywords.databaseID=" + id.ToString() + ");";

                SqlCommand myCommand = new SqlCommand(mySQL);

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: duration of SQL: " + myex.Message);
            }

        }

        #endregion
        /// <summary>
        /// Opens a read connection on myConnectionStringRead and passes it with id and mode to the
        /// overload that takes a connection, returning the list that overload produces. If opening
        /// fails, the empty list created first is returned and the message is kept in error.
        /// </summary>
        public List<ressourceMess> getressourcesMessSQL(int id, int mode)
        {
            List<ressourceMess> myUsers = new List<ressourceMess>();

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    myUsers = getressourcesMessSQL(myConnection, id, mode);
                }
            }
            catch (Exception myex)
            {
                error = myex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    // and dispose of the reference
                    myConnection.Dispose();
                }
            }

            return myUsers;
        }
    }
}
