/*
 * Reads and writes rooms, floors, keyword-to-database links and resource messages in a SQL Server
 * database. Most operations come in pairs. One overload opens its own connection from a stored
 * connection string, does the work or hands it to the other overload, and closes and disposes the
 * connection in finally. The other overload takes an already open SqlConnection, so a caller can
 * run several statements on one connection. Except for the connection-taking
 * ressourceMessInsertSQL, each method catches its failures, stores the message in the shared error
 * field and logs it through TVT.AjouteDebug, so reads return an empty or partial list and writes
 * just stop. Inserts that need the new key read it back with Select @@Identity on the same command
 * and connection right after the INSERT.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Text;
using System.Data.OleDb;
using Microsoft.SqlServer.Server;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using TVTLibCommon.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //==RoomAddSQL=====================================================
        public void RoomAddSQL(SqlConnection myConnection, Room user)
        {
            // Inserts one Room on a connection the caller has already opened and leaves that
            // connection open. On success the new identity value is written back into user.id, so
            // the same Room object can be referenced or updated afterwards. Any failure, including
            // a closed connection, ends in the catch below and leaves user.id unchanged.
            try
            {
                // A room with an empty name is skipped silently, with no insert and no id
                // assigned; a null name is not equal to the empty string and passes this check.
                if (user.name == "")
                    return;

                // The column list and the VALUES list each hold 23 entries in matching order. A
                // new column must be added in both places, and a text value also needs a matching
                // parameter below.
                String sql = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6]) VALUES (";
                // Numeric fields are written as quoted literals from ToString, for example '12'
                // for site 12, and the server converts them to the column type. Text and date
                // fields go through named parameters instead.
                sql += "'" + user.site.ToString() + "',";
                sql += "@name,";
                sql += "@Description,";
                sql += "@calendarName,";
                sql += "@signageName,";
                sql += "@calendarID,";
                sql += "@user,";
                sql += "@password,";
                sql += "'" + user.type.ToString() + "',";
                sql += "'" + user.capacity.ToString() + "',";
                sql += "@lastStat,";
                sql += "'" + user.Flags1.ToString() + "',";
                sql += "'" + user.Flags2.ToString() + "',";
                sql += "'" + user.logoID.ToString() + "',";
                sql += "@logo,";
                sql += "'" + user.mid.ToString() + "',";
                sql += "'" + user.order.ToString() + "',";
                sql += "@Param1,";
                sql += "@Param2,";
                sql += "@Param3,";
                sql += "@Param4,";
                sql += "@Param5,";
                sql += "@Param6);";
                // Parameters are matched by name, so the Add calls below need not follow the
                // VALUES order; @lastStat is added last although it sits in the middle of the
                // statement.
                SqlCommand myCommand = new SqlCommand(sql);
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
                // Param6 uses the Text type with no length, and a null Param6 is sent as an empty
                // string rather than as a null Value.
                myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                myCommand.Parameters.Add("@lastStat", System.Data.SqlDbType.DateTime).Value = user.lastStat;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // @@Identity returns the last identity value produced in this connection's
                // session, so it must run on the same connection right after the INSERT. The
                // reused command still carries the earlier parameters, which this query does not
                // reference.
                sql = "Select @@Identity";
                myCommand.CommandText = sql;
                // Convert.ToInt32 turns the returned numeric value into the int key; if the scalar
                // comes back as DBNull the conversion throws and control goes to the catch.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception e)
            {
                // error keeps only the latest message and the method returns normally, so a caller
                // must inspect error to detect a failed insert.
                error = e.Message;
                TVT.AjouteDebug("RoomAddSQL: error:" + error);
            }
        }


        //==RoomAddAllSQL=====================================================
        public void RoomAddAllSQL(SqlConnection myConnection, Batiment site)
        {
            // Inserts every room of a building over one open connection, stamps each room with the
            // building's id, and writes each new identity back into that room's id.
            try
            {
                // Iterates by index over site.Rooms and changes the rooms in place, so the
                // caller's list sees the new site, modifs and id values.
                for (int i = 0; i < site.Rooms.Count; i++)
                {
                    Room user = site.Rooms[i];

                    // The building id and the cleared modifs flag are set before the name test, so
                    // unnamed rooms that are skipped are still attached to the site and marked
                    // unmodified.
                    user.site = site.id;
                    user.modifs = false;

                    // Skipped rooms keep whatever id they already had.
                    if (user.name == "")
                        continue;


                    String sql = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6]) VALUES (";
                    // Uses site.id directly, which equals user.site after the assignment above;
                    // the rest of the statement is the same as in RoomAddSQL.
                    sql += "'" + site.id.ToString() + "',";
                    sql += "@name,";
                    sql += "@Description,";
                    sql += "@calendarName,";
                    sql += "@signageName,";
                    sql += "@calendarID,";
                    sql += "@user,";
                    sql += "@password,";
                    sql += "'" + user.type.ToString() + "',";
                    sql += "'" + user.capacity.ToString() + "',";
                    sql += "@lastStat,";
                    sql += "'" + user.Flags1.ToString() + "',";
                    sql += "'" + user.Flags2.ToString() + "',";
                    sql += "'" + user.logoID.ToString() + "',";
                    sql += "@logo,";
                    sql += "'" + user.mid.ToString() + "',";
                    sql += "'" + user.order.ToString() + "',";
                    sql += "@Param1,";
                    sql += "@Param2,";
                    sql += "@Param3,";
                    sql += "@Param4,";
                    sql += "@Param5,";
                    sql += "@Param6);";
                    // A new command is built for each room, so parameters never carry over from
                    // one room to the next.
                    SqlCommand myCommand = new SqlCommand(sql);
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
                    myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                    myCommand.Parameters.Add("@lastStat", System.Data.SqlDbType.DateTime).Value = user.lastStat;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    sql = "Select @@Identity";
                    myCommand.CommandText = sql;
                    // Each room's id is read right after its own INSERT, so the ids are assigned
                    // in list order.
                    user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The try wraps the whole loop, so the first failure stops it. Rooms before the
                // failure stay inserted and have their ids. Later rooms are not reached at all:
                // they are neither stamped nor inserted.
                error = e.Message;
                TVT.AjouteDebug("RoomAddAllSQL error : " + e.Message);
            }
        }

        //==getFloorsSQL===============================================
        public List<Floor> getFloorsSQL(int site, int mode)
        {
            // Returns the floors of a building when mode is 0, or the floor rows whose compteur
            // equals site for any other mode. The list is empty when nothing matches or when
            // opening the connection fails.
            List<Floor> Floors = new List<Floor>();
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never negative
            // even after Environment.TickCount wraps.
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // Reads open with myConnectionStringRead, while the write methods here open with
                // myConnectionString.
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String mySql;

                    if (mode == 0)
                    {
                        // In mode 0, site is a building id matched against idBat, and the results
                        // are sorted by name; for example, site 4 gives WHERE ((Floors.idBat)=4)
                        // ORDER BY Floors.name.
                        mySql = "SELECT * FROM Floors WHERE ((Floors.idBat)=" + site.ToString() + ") ORDER BY Floors.name;";                        
                    }
                    else
                    {
                        // In any other mode the argument is a floor key compared with compteur
                        // rather than a building id, and no ORDER BY is applied.
                        mySql = "SELECT * FROM Floors WHERE ((Floors.compteur)=" + site.ToString() + ");";
                    }

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    // Each Read call advances the reader to the next row until it returns false;
                    // rows are mapped and added one at a time.
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Columns are read by position because the query uses SELECT *, so this
                        // mapping depends on the Floors table's column order. In that order
                        // planName2 sits at 12 before planID2 at 13, unlike the INSERT column
                        // list. A NULL column leaves the Floor's default value in place.
                        Floor Floor = new Floor();
                        if (!myReader.IsDBNull(0)) Floor.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) Floor.idBat = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) Floor.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) Floor.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) Floor.order = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) Floor.planID = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) Floor.planName = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) Floor.Param1 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) Floor.Param2 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) Floor.Param3 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) Floor.Param4 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) Floor.Param5 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12)) Floor.planName2 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13)) Floor.planID2 = myReader.GetInt32(13);
                        if (!myReader.IsDBNull(14)) Floor.planMask = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) Floor.planID3 = myReader.GetInt32(15);

                        Floors.Add(Floor);
                    }

                    // The reader is closed before the connection is closed in finally. A failure
                    // partway through reading still returns the floors already added to the list.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getFloorsSQL: error=" + error);
            }
            finally
            {
                // finally runs whether the query succeeded or threw, so the connection is released
                // on every path, and Close is called only when it is still open.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }

                    myConnection.Dispose();
                }
            }

            // Timing is logged only when TVT.traceDuration is set, and it covers opening the
            // connection, running the query and cleanup.
            if (TVT.traceDuration)
            {
                int t1 = Environment.TickCount & Int32.MaxValue;
                // Masking the difference keeps the duration right across a wrap. With t0 =
                // 2147483600 and t1 = 50 after the tick count wraps, 50 - 2147483600 is
                // -2147483550, and masking it gives 98 ms.
                int dt = (t1 - t0) & Int32.MaxValue;
                TVT.AjouteDebug("getFloorsSQL: duration of SQL: " + dt.ToString() + "ms");
            }

            return Floors;
        }


        //==FloorUpdateSQL=====================================
        public void FloorUpdateSQL(Floor user)
        {
            // Opens its own write connection, runs the connection-taking FloorUpdateSQL overload,
            // and always closes the connection. That overload catches errors from the UPDATE
            // itself, so this catch mainly sees failures to open the connection.
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // Writes use myConnectionString while the readers use myConnectionStringRead, so
                // reads and writes can be directed separately.
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    FloorUpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorUpdateSQL: error:" + error);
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

            if (TVT.traceDuration)
            {
                int t1 = Environment.TickCount & Int32.MaxValue;
                int dt = (t1 - t0) & Int32.MaxValue;
                TVT.AjouteDebug("FloorUpdateSQL: duration of SQL: " + dt.ToString() + "ms");
            }
        }

        //==FloorInsertSQL=====================================
        public void FloorInsertSQL(Floor user)
        {
            // Inserts a floor on its own connection. Unlike FloorAddSQL it does not read back
            // @@Identity, so user.id is left unchanged.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The name check runs after Open. Returning from inside try still runs
                    // finally, so the connection is closed even for an unnamed floor.
                    if (user.name == "")
                        return;

                        // The 15 columns and 15 values are in matching order. idBat, order and the
                        // three plan ids are quoted literals, and the text fields are parameters.
                        String sql = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        sql += "'" + user.idBat.ToString() + "',";
                        sql += "@name,";
                        sql += "@description,";
                        sql += "'" + user.order.ToString() + "',";
                        sql += "'" + user.planID.ToString()+ "',";
                        sql += "'" + user.planID2.ToString() + "',";
                        sql += "'" + user.planID3.ToString() + "',";
                        sql += "@planName,";
                        sql += "@planName2,";
                        sql += "@planMask,";
                        sql += "@Param1,";
                        sql += "@Param2,";
                        sql += "@Param3,";
                        sql += "@Param4,";
                        sql += "@Param5);";
                    // Parameter names must match the placeholders in the statement. planName,
                    // planName2 and planMask are limited to 512 characters here, while description
                    // and the Param fields take 4000.
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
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
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorUpdateSQL: error:" + error);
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

        //==FloorUpdateSQL=====================================
        public void FloorUpdateSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                // Builds an UPDATE that rewrites every stored floor field except idBat, keyed by
                // compteur equal to user.id. The floor must already carry its database id; an id
                // that matches no row updates nothing and raises no error.
                String sql = "UPDATE Floors SET Floors.[name]=@name";
                sql += ",Floors.[description]=@Description";
                // order and the plan ids are inlined as quoted numbers, for example
                // ,Floors.[order]='3' for order 3.
                sql += ",Floors.[order]='"+user.order.ToString()+"'";      
                sql += ",Floors.[planID]='"+user.planID.ToString()+"'";
                sql += ",Floors.[planID2]='" + user.planID2.ToString() + "'";
                sql += ",Floors.[planID3]='" + user.planID3.ToString() + "'";
                sql += ",Floors.[planName]=@planName";                
                sql += ",Floors.[Param1]=@Param1";
                sql += ",Floors.[Param2]=@Param2";
                sql += ",Floors.[Param3]=@Param3";
                sql += ",Floors.[Param4]=@Param4";
                sql += ",Floors.[Param5]=@Param5";
                sql += ",Floors.[planName2]=@planName2";
                sql += ",Floors.[planMask]=@planMask";

                sql += " WHERE ((Floors.compteur)=" + user.id.ToString() + ");";
                // The full statement text is logged on every update, with the placeholders shown
                // rather than their values.
                TVT.AjouteDebug("FloorsUpdateSQL:"+sql);

                SqlCommand myCommand = new SqlCommand(sql);
                // The text fields are bound here with the same size limits that the floor insert
                // methods use.
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;            
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;

                myCommand.Connection = myConnection;
                // The affected-row count from ExecuteNonQuery is discarded, so callers cannot tell
                // whether a floor was found.
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorsUpdateSQL error:" + error);
            }
        }

        //==FloorDeleteSQL=====================================
        public void FloorDeleteSQL(int id)
        {
            // Deletes a single floor by its compteur key on its own connection. The statement is
            // run by the overload below, which catches its own errors.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    FloorDeleteSQL(myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorUpdateSQL: error:" + error);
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


        //==FloorDeleteSQL=====================================
        public void FloorDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string sql;

                // For example, id 7 gives DELETE FROM Floors WHERE (((Floors.compteur)=7)); the
                // caller's connection stays open afterwards.
                sql = "DELETE FROM Floors WHERE (((Floors.compteur)=" + id.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorDeleteSQL: duration of SQL: " + e.Message);
            }
        }


        //==FloorDeleteAllSQL=====================================
        public void FloorDeleteAllSQL(SqlConnection myConnection, int id)
        {    
            // Removes every floor whose idBat equals id, so here id is a building id rather than a
            // floor key. Running it for a building with no floors deletes nothing and is not an
            // error.
            try
            {
                string sql;
                
                sql = "DELETE FROM Floors WHERE (((Floors.idBat)=" + id.ToString() + "));";
                
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorDeleteAllSQL error:" + e.Message);
            }
        }

        //==FloorAddSQL=====================================
        public void FloorAddSQL(SqlConnection myConnection, Floor user)
        {
            // Does the same insert as FloorInsertSQL but on a caller-owned connection. It writes
            // the new identity into user.id, which FloorUpdateSQL and FloorDeleteSQL later use as
            // the compteur key.
            try
            {
                // Unnamed floors are skipped before any SQL runs, leaving user.id as it was.
                if (user.name == "")
                    return;

                string sql = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                sql += "'" + user.idBat.ToString() + "',";
                sql += "@name,";
                sql += "@description,";
                sql += "'" + user.order.ToString() + "',";
                sql += "'" + user.planID.ToString() + "',";
                sql += "'" + user.planID2.ToString() + "',";
                sql += "'" + user.planID3.ToString() + "',";
                sql += "@planName,";
                sql += "@planName2,";
                sql += "@planMask,";
                sql += "@Param1,";
                sql += "@Param2,";
                sql += "@Param3,";
                sql += "@Param4,";
                sql += "@Param5);";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;                
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // This must run on the same connection immediately after the INSERT so that
                // @@Identity refers to this floor row.
                sql = "Select @@Identity";
                myCommand.CommandText = sql;                
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("FloorAddSQL: error:" + error);
            }
        }

        //==getmasterDBKeywordsSQL===============================================
        public List<masterDBKeywords> getmasterDBKeywordsSQL(String dbKeyword)
        {
            // Returns every masterDBKeywords row whose dbKeyword equals the given text, mapping
            // columns 0 to 2 by position to id, databaseID and dbKeyword. On error the list is
            // empty or holds the rows read so far.
            List<masterDBKeywords> masterDBKeywordss = new List<masterDBKeywords>();
            SqlConnection myConnection = null;
      
            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String mySql;
                    mySql = "SELECT * FROM masterDBKeywords WHERE (masterDBKeywords.dbKeyword=@email);";

                    SqlCommand myCommand = new SqlCommand(mySql);
                    myCommand.Connection = myConnection;
                    // The keyword is sent as a parameter declared with 50 characters, while
                    // masterDBKeywordsInsertSQL declares 255 for the same value.
                    myCommand.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = dbKeyword;

                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        masterDBKeywords masterDBKeywords = new masterDBKeywords();
                        if (!myReader.IsDBNull(0)) masterDBKeywords.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) masterDBKeywords.databaseID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) masterDBKeywords.dbKeyword = myReader.GetString(2);

                        masterDBKeywordss.Add(masterDBKeywords);
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getmasterDBKeywordsSQL: error=" + error);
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

            return masterDBKeywordss;
        }

        //==masterDBKeywordsInsertSQL=====================================
        public void masterDBKeywordsInsertSQL(masterDBKeywords user)
        {                    
            // Links a keyword to a database id. Empty keywords are ignored after the connection
            // opens, and finally still closes it. No identity is read back, so user.id stays
            // unchanged.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (user.dbKeyword == "")
                        return;

                    String sql = "INSERT INTO masterDBKeywords([databaseID],[dbKeyword]) VALUES (";
                    // databaseID is inlined as a quoted number, and dbKeyword is a parameter of up
                    // to 255 characters.
                    sql += "'" + user.databaseID.ToString() + "',";
                    sql += "@dbKeyword);" ;

                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Parameters.Add("@dbKeyword", System.Data.SqlDbType.NVarChar, 255).Value = user.dbKeyword;
                    
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("masterDBKeywordsInsertSQL: error:" + error);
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

        //==masterDBKeywordsDeleteSQL=====================================

        public void masterDBKeywordsDeleteSQL(int id)
        {
            // Opens a write connection and hands it to the overload below, which catches its own
            // errors, so this catch mainly sees connection failures.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    masterDBKeywordsDeleteSQL(myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("masterDBKeywordsDeleteSQL: error:" + error);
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
        /// The id argument is matched against databaseID, not against the row key, so every keyword
        /// row linked to that database is deleted at once. For example, id 5 removes all rows with
        /// databaseID 5.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(SqlConnection myConnection, int id)
        {            
            try
            {
                string sql;

                sql = "DELETE FROM masterDBKeywords WHERE (masterDBKeywords.databaseID=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("masterDBKeywordsDeleteSQL: duration of SQL: " + e.Message);
            }
        }

        //==getressourcesMessSQL===============================================
        public List<ressourceMess> getressourcesMessSQL(int id, int mode)
        {
            // Opens a read connection, hands the work to the connection-taking overload, and logs
            // the total time when tracing is enabled. mode means the same thing here as in that
            // overload.
            List<ressourceMess> ressourcesMess = new List<ressourceMess>();
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The inner overload catches its own query errors and returns what it has
                    // read, so this catch mainly sees failures to open the connection.
                    ressourcesMess = getressourcesMessSQL(myConnection, id, mode);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getressourcesMessSQL: error=" + error);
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

            if (TVT.traceDuration)
            {
                int t1 = Environment.TickCount & Int32.MaxValue;
                int dt = (t1 - t0) & Int32.MaxValue;
                TVT.AjouteDebug("getressourcesMessSQL: duration of SQL: " + dt.ToString() + "ms");
            }

            return ressourcesMess;
        }

        //==getressourcesMessSQL===============================================
        public List<ressourceMess> getressourcesMessSQL(SqlConnection myConnection, int id, int mode)
        {
            // Mode 0 returns every ressourcesMess row with no filter and no ordering; any other
            // mode returns the rows whose compteur equals id. The caller owns the connection, and
            // it stays open.
            List<ressourceMess> ressourcesMess = new List<ressourceMess>();

            try
            {
                String mySql;

                if (mode == 0)
                {
                    mySql = "SELECT * FROM ressourcesMess;";
                }
                else
                {
                    // For example, mode 1 and id 42 give SELECT * FROM ressourcesMess WHERE
                    // ((ressourcesMess.compteur)=42);
                    mySql = "SELECT * FROM ressourcesMess WHERE ((ressourcesMess.compteur)=" + id.ToString() + ");";
                }

                SqlCommand myCommand = new SqlCommand(mySql);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // Columns 0 to 12 are mapped by position from SELECT *, so a change to the
                    // table's column order changes this mapping; column 12 is read as a DateTime
                    // into dt.
                    ressourceMess ressourceMess = new ressourceMess();

                    if (!myReader.IsDBNull(0)) ressourceMess.id = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1)) ressourceMess.idRoom = myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2)) ressourceMess.idBat = myReader.GetInt32(2);
                    if (!myReader.IsDBNull(3)) ressourceMess.idBElt = myReader.GetInt32(3);
                    if (!myReader.IsDBNull(4)) ressourceMess.categorie = myReader.GetInt32(4);
                    if (!myReader.IsDBNull(5)) ressourceMess.Type = myReader.GetInt32(5);
                    if (!myReader.IsDBNull(6)) ressourceMess.Name = myReader.GetString(6);
                    if (!myReader.IsDBNull(7)) ressourceMess.Param1 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8)) ressourceMess.Param2 = myReader.GetString(8);
                    if (!myReader.IsDBNull(9)) ressourceMess.Param3 = myReader.GetString(9);
                    if (!myReader.IsDBNull(10)) ressourceMess.Param4 = myReader.GetString(10);
                    if (!myReader.IsDBNull(11)) ressourceMess.Param5 = myReader.GetString(11);
                    if (!myReader.IsDBNull(12)) ressourceMess.dt = myReader.GetDateTime(12);

                    ressourcesMess.Add(ressourceMess);
                }

                myReader.Close();
                myReader.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getressourcesMessSQL: error=" + error);
            }

            return ressourcesMess;
        }

        //==ressourceMessInsertSQL=====================================
        public void ressourceMessInsertSQL(ressourceMess user)
        {
            // Inserts on its own connection and discards the new key returned by the overload. An
            // empty Name is skipped after the connection opens, and finally closes the connection
            // either way.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (user.Name == "")
                        return;

                    // The overload has no catch of its own, so its exceptions, including any from
                    // the identity read, end up in this method's catch.
                    ressourceMessInsertSQL(myConnection, user);                   
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ressourceMessInsertSQL: error:" + error);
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

        //==ressourceMessInsertSQL=====================================
        public int ressourceMessInsertSQL(SqlConnection myConnection, ressourceMess user)
        {
            // Has no try/catch, so any database error propagates to the caller, unlike the other
            // connection-taking methods here. The 12 columns and values are in matching order,
            // with the five integer fields inlined as quoted numbers.
            String sql = "INSERT INTO ressourcesMess([idRoom],[idBat],[idBElt],[categorie],[Type],[dt],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
            sql += "'" + user.idRoom.ToString() + "',";
            sql += "'" + user.idBat.ToString() + "',";
            sql += "'" + user.idBElt.ToString() + "',";   
            sql += "'" + user.categorie.ToString() + "',";
            sql += "'" + user.Type.ToString() + "',";
            sql += "@dt,";   
            sql += "@Name,";
            sql += "@Param1,";
            sql += "@Param2,";
            sql += "@Param3,";
            sql += "@Param4,";
            sql += "@Param5);";


            SqlCommand myCommand = new SqlCommand(sql);
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
            // dt is stamped with the local time of the insert, so any dt already set on user is
            // not stored.
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            sql = "Select @@Identity";
            myCommand.CommandText = sql;
            // The new compteur is returned rather than written into user.id, so a caller that
            // needs it must take the return value.
            int reCompteur = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();

            return reCompteur;
        }

        //==ressourcesMessDeleteSQL=====================================
        public void ressourcesMessDeleteSQL(int id)
        {
            // Opens its own write connection and passes it, with id, to the connection-taking
            // ressourcesMessDeleteSQL. Any exception that reaches this method is recorded in
            // error, and the connection is closed in finally.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new System.Data.SqlClient.SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    ressourcesMessDeleteSQL(myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ressourcesMessDeleteSQL: error:" + error);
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
