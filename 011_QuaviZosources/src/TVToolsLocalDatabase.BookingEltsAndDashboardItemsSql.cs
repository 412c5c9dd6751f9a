/*
 * Saves booking elements with their buildings, rooms, floors, capteurs and IPX800s to SQL Server,
 * and reads and writes dashboard items in the ApplicationItems table. Each public entry point
 * opens its own SqlConnection, runs its commands on it and then closes and disposes it in finally.
 * Helpers such as TVTBookingEltAddSQL and TVTBookingEltUpdateSQL instead take an open connection
 * from the caller. An id of 0 marks a record not yet stored: it is inserted and gets its identity
 * back through Select @@Identity. Stored records are updated when their modifs flag is set, and
 * ids queued in deleted lists are removed. Most failures are caught, not thrown, and the message
 * goes to the shared error field and usually to AjouteDebugSQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

    /// <summary>
    /// Saves a booking element and everything under it over one connection opened from
    /// myConnectionString. A booking with idBElt 0 is inserted with company_ID and then, once it
    /// has an id, all its buildings go in through BatimentAddAllSQL. A stored booking is updated
    /// only when modifs is set. Each of its buildings is then walked: new ones are added, and
    /// stored ones are updated, have their rooms, floors, capteurs and IPX800s saved, and have
    /// their deleted lists applied. Ids in deleteBatiments are deleted last.
    /// </summary>
    public void TVTBookingUpdateSQL(TVTBookingElt user, int company_ID)
    {
        SqlConnection myConnection = null;
        // user is dereferenced here, before the try, so a null user throws to the caller instead
        // of being recorded in error.
        AjouteDebugSQL("TVTBookingUpdateSQL: " + user.filename);
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                    // idBElt 0 marks a booking not yet stored. This branch does not look at any
                    // deleted list or at deleteBatiments; those are handled only when the booking
                    // already has an id.
                    if (user.idBElt == 0)
                    {
                        // The booking insert runs on the connection opened above, and
                        // BatimentAddAllSQL then reuses it, so the booking and its buildings share
                        // one open connection.
                        TVTBookingEltAddSQL(myConnection, user, company_ID);
                        // The flag is cleared even when the insert failed, because
                        // TVTBookingEltAddSQL swallows its own errors. In that case idBElt stays 0,
                        // so the next save inserts it again, and the buildings wait for it.
                        user.modifs = false;
                        // Example: the insert returns identity 42, idBElt becomes 42 and the
                        // buildings are added under it. If the insert fails, idBElt is still 0 and
                        // this block is skipped.
                        if (user.idBElt != 0 && user.Batiments != null && user.Batiments.Count > 0)
                        {
                            BatimentAddAllSQL(myConnection, user);
                        }
                    }
                    else
                    {
                        // mise a jour de booking
                        if (user.modifs)
                        {
                            // TVTBookingEltUpdateSQL catches its own exceptions and returns
                            // normally. A failed booking update therefore does not stop the
                            // buildings below from being saved. The flag is cleared before the
                            // call, and the update sets it again when it fails, so the next save
                            // retries it. The failure shows in error and in the debug log.
                            user.modifs = false;
                            TVTBookingEltUpdateSQL(myConnection, user);
                        }
                        // ajouter ou mettre a jour les batiments
                        if (user.Batiments != null && user.Batiments.Count>0)
                        {
                            for (Int32 i = 0; i < user.Batiments.Count; i++)
                            {
                                Batiment bat = user.Batiments[i];
                                // Logs each building before it is written, which helps place a
                                // failure that the outer catch records only by its message.
                                AjouteDebugSQL("TVTBookingUpdateSQL bat: id=" + bat.id.ToString() + " name=" + bat.name + " modifs=" + bat.modifs.ToString() + " param1=" + bat.Param1);
                                // A new building gets user.idBElt as its parent. Its rooms,
                                // floors, capteurs and IPX800s are not walked here; only buildings
                                // that already have an id reach the child loops in the else
                                // branch.
                                if (bat.id == 0)
                                {
                                    BatimentAddSQL(myConnection, bat, user.idBElt);
                                    bat.modifs = false;
                                }
                                else
                                {
                                    if (bat.modifs)
                                    {
                                        // Stored buildings are updated only when modifs is set,
                                        // but their child lists are visited every time, since
                                        // children carry their own ids and flags.
                                        BatimentUpdateSQL(myConnection, bat);
                                        bat.modifs = false;
                                    }
                                    // la liste des Rooms 
                                    if (bat.Rooms != null && bat.Rooms.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.Rooms.Count; j++)
                                        {
                                            Room room = bat.Rooms[j];
                                            // New rooms get bat.id as site before RoomAddSQL,
                                            // which links them to their building. The flag is
                                            // cleared before the call, so if RoomAddSQL throws,
                                            // the flag is already false for the next save.
                                            if (room.id == 0)
                                            {
                                                room.modifs = false;
                                                room.site = bat.id;
                                                RoomAddSQL(myConnection, room);
                                            }
                                            else
                                                if (room.modifs)
                                                {
                                                    room.modifs = false;
                                                    RoomUpdateSQL(myConnection, room);
                                                }
                                        }
                                    }
                                    // ressources supprimees
                                    if (bat.deletedRessources.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.deletedRessources.Count; j++)
                                        {
                                            ressourcesDeleteSQL(myConnection, bat.deletedRessources[j]);
                                        }
                                        // A fresh list replaces the old one only after every id
                                        // was deleted. If a delete throws, the loop stops and the
                                        // list keeps all its ids, so they are all sent again on
                                        // the next save, including the ones already removed.
                                        bat.deletedRessources = new List<Int32>();
                                    }
                                    // Rooms supprimees
                                    if (bat.deletedRooms.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.deletedRooms.Count; j++)
                                        {
                                            RoomDeleteSQL(myConnection, bat.deletedRooms[j]);
                                        }
                                        // Room deletions run after the room loop, so a room id
                                        // found both in Rooms and in deletedRooms is first
                                        // written, then deleted.
                                        bat.deletedRooms = new List<Int32>();
                                    }
                                    // la liste des Floors 
                                    if (bat.Floors != null && bat.Floors.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.Floors.Count; j++)
                                        {
                                            Floor flo = bat.Floors[j];
                                            // Floors, capteurs and IPX800s follow the room
                                            // pattern: id 0 means insert under this building,
                                            // otherwise update only when modifs is set, with the
                                            // flag cleared before the call.
                                            if (flo.id == 0)
                                            {
                                                flo.modifs = false;
                                                // idBat takes the building's id so the new floor row
                                                // links to it; batID on capteurs and batimentId on
                                                // IPX800s below play the same role.
                                                flo.idBat = bat.id;
                                                FloorAddSQL(myConnection, flo);
                                            }
                                            else
                                                if (flo.modifs)
                                                {
                                                    flo.modifs = false;
                                                    FloorUpdateSQL(myConnection, flo);
                                                }
                                        }
                                    }
                                    // Floors supprimees
                                    if (bat.deletedFloors.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.deletedFloors.Count; j++)
                                        {
                                            FloorDeleteSQL(myConnection, bat.deletedFloors[j]);
                                        }
                                        bat.deletedFloors = new List<Int32>();
                                    }
                                    // la liste des capteurs 
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.capteurs.Count; j++)
                                        {
                                            capteur capt = bat.capteurs[j];
                                            if (capt.id == 0)
                                            {
                                                capt.modifs = false;
                                                capt.batID = bat.id;
                                                capteurAddSQL(myConnection, capt);
                                            }
                                            else
                                                if (capt.modifs)
                                            {
                                                capt.modifs = false;
                                                capteurUpdateSQL(myConnection, capt);
                                            }
                                        }
                                    }
                                    // capteurs supprimees
                                    if (bat.deletedCapteurs.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.deletedCapteurs.Count; j++)
                                        {
                                            capteurDeleteSQL(myConnection, bat.deletedCapteurs[j]);
                                        }
                                        bat.deletedCapteurs = new List<Int32>();
                                    }
                                    // la liste des IPX800s 
                                    if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.IPX800s.Count; j++)
                                        {
                                            IPX800 ipx = bat.IPX800s[j];
                                            if (ipx.id == 0)
                                            {
                                                ipx.modifs = false;
                                                ipx.batimentId = bat.id;
                                                IPX800AddSQL(myConnection, ipx);
                                            }
                                            else
                                                if (ipx.modifs)
                                                {
                                                    ipx.modifs = false;
                                                    IPX800UpdateSQL(myConnection, ipx);
                                                }
                                        }
                                    }
                                    // IPXs supprimees
                                    if (bat.deletedIPX800s.Count > 0)
                                    {
                                        for (Int32 j = 0; j < bat.deletedIPX800s.Count; j++)
                                        {
                                            IPX800DeleteSQL(myConnection, bat.deletedIPX800s[j]);
                                        }
                                        bat.deletedIPX800s = new List<Int32>();
                                    }
                                }
                            }
                        }
                        // batiments effacees
                        if (user.deleteBatiments != null && user.deleteBatiments.Count > 0)
                        {
                            for (Int32 i = 0; i < user.deleteBatiments.Count; i++)
                            {
                                BatimentDeleteSQL(myConnection, user.deleteBatiments[i]);
                            }
                        }
                    }
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("TVTBookingUpdateSQL: error:" + error);
        }
        finally
        {
            // Runs on success and on failure, so the connection is released whether or not Open or
            // a command threw; Close is called only when the connection reached the Open state.
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
    }

    /// <summary>
    /// Writes only the booking row over its own connection, without checking modifs and without
    /// touching buildings. TVTBookingEltUpdateSQL records its own failures in error. A failure to
    /// open the connection is only logged here, through the local db, and error is left as it was.
    /// </summary>
    public void TVTBookingUpdateSQL(TVTBookingElt user)
    {
        SqlConnection myConnection = null;
        string db = "";
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                TVTBookingEltUpdateSQL(myConnection, user);
             }
        }
        catch (Exception e)
        {
            db = e.Message;
            AjouteDebugSQL("TVTBookingUpdateSQL: error:" + db);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
    }

    /// <summary>
    /// Numeric fields are written as quoted literals built with ToString, and SQL Server converts
    /// them to the column types. Text fields go through parameters. The row is picked by Compteur
    /// equal to idBElt, and company_ID is never changed here. Exceptions are caught here and stored
    /// in error, so callers carry on after a failure; modifs is set again, so the row is retried.
    /// </summary>
    public void TVTBookingEltUpdateSQL(SqlConnection myConnection, TVTBookingElt user)
     {
            // The command text mixes inline numeric values with named parameters. Every @ name
            // written into the text must have a matching Parameters.Add below, or SQL Server
            // rejects the command.
            try
            {
                String queryString = "UPDATE bookingElt SET bookingElt.[filename]=@filename";
                queryString = queryString + ",bookingElt.[mode]='" + user.mode.ToString() + "'";
                queryString = queryString + ",bookingElt.[mode1]='" + user.mode1.ToString() + "'";
                queryString = queryString + ",bookingElt.[Description]=@Description";
                queryString = queryString + ",bookingElt.[nbreJours]='" + user.nbreJours.ToString() + "'";
                queryString = queryString + ",bookingElt.[nbreJours1]='" + user.nbreJours1.ToString() + "'";
                queryString = queryString + ",bookingElt.[url]=@url";
                queryString = queryString + ",bookingElt.[user]=@user";
                queryString = queryString + ",bookingElt.[password]=@password";
                queryString = queryString + ",bookingElt.[logoID]='" + user.logoID.ToString() + "'";
                queryString = queryString + ",bookingElt.[logo]=@logo";
                queryString = queryString + ",bookingElt.[calendarNum]='" + user.calendarNum.ToString() + "'";
                queryString = queryString + ",bookingElt.[TVTKeyID]=@TVTKeyID";
                queryString = queryString + ",bookingElt.[TVTKeyRoomListG]=@TVTKeyRoomListG";
                queryString = queryString + ",bookingElt.[Flags1]='" + user.Flags1.ToString() + "'";
                queryString = queryString + ",bookingElt.[Flags2]='" + user.Flags2.ToString() + "'";
                queryString = queryString + ",bookingElt.[Param1]=@Param1";
                queryString = queryString + ",bookingElt.[Param2]=@Param2";
                queryString = queryString + ",bookingElt.[Param3]=@Param3";
                queryString = queryString + ",bookingElt.[Param4]=@Param4";
                queryString = queryString + ",bookingElt.[Param5]=@Param5";
                queryString = queryString + ",bookingElt.[Param6]=@Param6";
                // Example: idBElt 17 gives WHERE ((bookingElt.Compteur)=17);. The row count
                // returned by ExecuteNonQuery is not checked, so a Compteur that matches no row
                // updates nothing and raises no error.
                queryString = queryString + " WHERE ((bookingElt.Compteur)=" + user.idBElt.ToString() + ");";
                // The logged text holds only the @ names for text fields, not their values;
                // numeric fields appear inline.
                AjouteDebugSQL("TVTBookingEltUpdate:" + queryString);
                SqlCommand myCommand = new SqlCommand(queryString);
                // SqlClient treats a parameter whose Value is null, not DBNull.Value, as not
                // supplied, and the command then fails. A string field left null therefore ends in
                // the catch below.
                System.Data.SqlClient.SqlParameter filenameParam = myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255);
                filenameParam.Value = user.filename;
                System.Data.SqlClient.SqlParameter DescriptionParam = myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000);
                DescriptionParam.Value = user.Description;
                System.Data.SqlClient.SqlParameter urlParam = myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255);
                urlParam.Value = user.url;
                System.Data.SqlClient.SqlParameter userParam = myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255);
                userParam.Value = user.user;
                System.Data.SqlClient.SqlParameter passwordParam = myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255);
                passwordParam.Value = user.password;
                System.Data.SqlClient.SqlParameter logoParam = myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255);
                logoParam.Value = user.logo;
                System.Data.SqlClient.SqlParameter TVTKeyIDParam = myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255);
                TVTKeyIDParam.Value = user.TVTKeyID;
                System.Data.SqlClient.SqlParameter TVTKeyRoomListGParam = myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255);
                TVTKeyRoomListGParam.Value = user.TVTKeyRoomListG;
                System.Data.SqlClient.SqlParameter Param1Param = myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
                Param1Param.Value = user.Param1;
                System.Data.SqlClient.SqlParameter Param2Param = myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
                Param2Param.Value = user.Param2;
                System.Data.SqlClient.SqlParameter Param3Param = myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000);
                Param3Param.Value = user.Param3;
                System.Data.SqlClient.SqlParameter Param4Param = myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000);
                Param4Param.Value = user.Param4;
                System.Data.SqlClient.SqlParameter Param5Param = myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000);
                Param5Param.Value = user.Param5;
                // Param6 is the only parameter sent as Text, and it has no declared size.
                System.Data.SqlClient.SqlParameter Param6Param = myCommand.Parameters.Add("@Param6", SqlDbType.Text);
                Param6Param.Value = user.Param6;
                myCommand.Connection = myConnection;
                // Runs on the connection the caller opened; this method neither opens nor closes
                // it.
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                user.modifs = true;
                AjouteDebugSQL("TVTBookingEltUpdate: error:" + error);
            }
        }


        public void TVTBookingEltDelete1SQL(ref SqlConnection myConnection, Int32 id, Int32 dirType)
        {
        }

        /// <summary>
        /// Inserts a booking row for company_ID and stores the new identity in user.idBElt. The
        /// caller passes an open connection and keeps ownership of it. On failure, error is set,
        /// the message is logged, and idBElt keeps its old value, which TVTBookingUpdateSQL reads
        /// as the sign to skip the buildings.
        /// </summary>
        public void TVTBookingEltAddSQL(SqlConnection myConnection, TVTBookingElt user, Int32 company_ID)
        {
            try
            {
                String queryString = "INSERT INTO bookingElt([company_ID],[filename],[mode],[mode1],[Description],[nbreJours],[nbreJours1],[url],[user],[password],[logoID],[logo],[calendarNum],[TVTKeyID],[TVTKeyRoomListG],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6]) VALUES ";
                queryString = queryString + "(";
                // company_ID and the numeric fields go in as quoted literals. The VALUES list must
                // stay aligned with the column list above, 23 entries each, in the same order.
                queryString = queryString + "'" + company_ID.ToString() + "',";
                queryString = queryString + "@filename,"; //user.filename
                queryString = queryString + "'" + user.mode.ToString() + "',";
                queryString = queryString + "'" + user.mode1.ToString() + "',";
                queryString = queryString + "@Description,"; //user.Description
                queryString = queryString + "'" + user.nbreJours.ToString() + "',";
                queryString = queryString + "'" + user.nbreJours1.ToString() + "',";
                queryString = queryString + "@url,"; //user.url
                queryString = queryString + "@user,"; //user.user 
                queryString = queryString + "@password,"; //user.password
                queryString = queryString + "'" + user.logoID.ToString() + "',";
                queryString = queryString + "@logo,"; //user.logo
                queryString = queryString + "'" + user.calendarNum.ToString() + "',";
                queryString = queryString + "@TVTKeyID,"; //user.TVTKeyID   
                queryString = queryString + "@TVTKeyRoomListG,";              
                queryString = queryString + "'" + user.Flags1.ToString() + "',";
                queryString = queryString + "'" + user.Flags2.ToString() + "',";
                queryString = queryString + "@Param1,";   //user.Param1            
                queryString = queryString + "@Param2,";   //user.Param2 
                queryString = queryString + "@Param3,";   //user.Param3 
                queryString = queryString + "@Param4,";   //user.Param4 
                queryString = queryString + "@Param5,";   //user.Param5 
                queryString = queryString + "@Param6);";  //user.Param6
                SqlCommand myCommand = new SqlCommand(queryString);
                System.Data.SqlClient.SqlParameter filenameParam = myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255);
                filenameParam.Value = user.filename;
                System.Data.SqlClient.SqlParameter DescriptionParam = myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000);
                DescriptionParam.Value = user.Description;
                System.Data.SqlClient.SqlParameter urlParam = myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255);
                urlParam.Value = user.url;
                System.Data.SqlClient.SqlParameter userParam = myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255);
                userParam.Value = user.user;
                System.Data.SqlClient.SqlParameter passwordParam = myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255);
                passwordParam.Value = user.password;
                System.Data.SqlClient.SqlParameter logoParam = myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255);
                logoParam.Value = user.logo;
                System.Data.SqlClient.SqlParameter TVTKeyIDParam = myCommand.Parameters.Add("@TVTKeyID", SqlDbType.NVarChar, 255);
                TVTKeyIDParam.Value = user.TVTKeyID;
                System.Data.SqlClient.SqlParameter TVTKeyRoomListGParam = myCommand.Parameters.Add("@TVTKeyRoomListG", SqlDbType.NVarChar, 255);
                TVTKeyRoomListGParam.Value = user.TVTKeyRoomListG;
                System.Data.SqlClient.SqlParameter Param1Param = myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
                Param1Param.Value = user.Param1;
                System.Data.SqlClient.SqlParameter Param2Param = myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
                Param2Param.Value = user.Param2;
                System.Data.SqlClient.SqlParameter Param3Param = myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000);
                Param3Param.Value = user.Param3;
                System.Data.SqlClient.SqlParameter Param4Param = myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000);
                Param4Param.Value = user.Param4;
                System.Data.SqlClient.SqlParameter Param5Param = myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000);
                Param5Param.Value = user.Param5;
                System.Data.SqlClient.SqlParameter Param6Param = myCommand.Parameters.Add("@Param6", SqlDbType.Text);
                Param6Param.Value = user.Param6;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                // @@Identity gives the last identity value created on this session, so it runs on
                // the same command and connection right after the insert. The insert's parameters
                // stay attached but are not referenced by this SELECT.
                queryString = "Select @@Identity";
                myCommand.CommandText = queryString;
                // Convert.ToInt32 turns the returned numeric into the id. If the SELECT returns
                // DBNull, Convert throws and the catch leaves idBElt unchanged.
                user.idBElt = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTBookingEltAddSQL error: "+e.Message);
            }

        }

    /// <summary>
    /// Returns the items of one dashboard sorted by order1. The result is never null: it is an
    /// empty list when nothing matches or the query fails before the first row, and it holds the
    /// items read so far when a later row fails.
    /// </summary>
    public List<TVTDashboardItem> getTVTDashboardItemListSQL(int dashboard)
    {
        List<TVTDashboardItem> ldi = new List<TVTDashboardItem>();
        SqlConnection myConnection = null;
        try
        {
            // Reads go through myConnectionStringRead; the write methods in this file open
            // myConnectionString instead.
            myConnection = new SqlConnection(myConnectionStringRead);
            if (myConnection != null)
            {
                myConnection.Open();
                // dashboard is an int, so the WHERE literal is plain digits. Example: 5 gives
                // WHERE ((ApplicationItems.dashboard)=5) ORDER BY ApplicationItems.order1.
                string queryString = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order1;";
                SqlCommand myCommand = new SqlCommand(queryString);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    TVTDashboardItem item = new TVTDashboardItem();
                    // Columns are read by position from SELECT *, so ordinals 0 to 10 must stay in
                    // the table order that feeds compteur, dashboard, type, mid, order, name and
                    // Param1 to Param5. Columns past 10 are ignored. A NULL leaves the field at
                    // the TVTDashboardItem default. A column of another type makes GetInt32 or
                    // GetString throw.
                    if (!myReader.IsDBNull(0))
                    {
                        item.compteur = myReader.GetInt32(0);
                    }
                    if (!myReader.IsDBNull(1))
                    {
                        item.dashboard = myReader.GetInt32(1);
                    }
                    if (!myReader.IsDBNull(2))
                    {
                        item.type = myReader.GetInt32(2);
                    }
                    if (!myReader.IsDBNull(3))
                    {
                        item.mid = myReader.GetInt32(3);
                    }
                    if (!myReader.IsDBNull(4))
                    {
                        item.order = myReader.GetInt32(4);
                    }
                    if (!myReader.IsDBNull(5))
                    {
                            item.name = myReader.GetString(5);
                    }
                    if (!myReader.IsDBNull(6))
                    {
                            item.Param1 = myReader.GetString(6);
                    }
                    if (!myReader.IsDBNull(7))
                    {
                            item.Param2 = myReader.GetString(7);
                    }
                    if (!myReader.IsDBNull(8))
                    {
                            item.Param3 = myReader.GetString(8);
                    }
                    if (!myReader.IsDBNull(9))
                    {
                            item.Param4 = myReader.GetString(9);
                    }
                    if (!myReader.IsDBNull(10))
                    {
                            item.Param5 = myReader.GetString(10);
                    }
                    ldi.Add(item);
                 }
                myReader.Close();
                myReader.Dispose();
           }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("getTVTDashboardList: error=" + error);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
        return ldi;
    }

    /// <summary>
    /// Updates one ApplicationItems row, chosen by user.compteur, over its own connection. The
    /// dashboard column is not written, and a compteur with no matching row changes nothing without
    /// error. Failures go to error and the debug log.
    /// </summary>
    public void TVTDashboardItemsUpdateSQL(TVTDashboardItem user)
    {
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                // Open is inside the try, so a connection failure is recorded in error rather than
                // thrown.
                myConnection.Open();
                String queryString = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name";
                // type is written to column type1 and order to order1, the column the read above
                // sorts by.
                queryString = queryString + ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                queryString = queryString + ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                queryString = queryString + ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                queryString = queryString + ",ApplicationItems.[Param1]=@Param1";
                queryString = queryString + ",ApplicationItems.[Param2]=@Param2";
                queryString = queryString + ",ApplicationItems.[Param3]=@Param3";
                queryString = queryString + ",ApplicationItems.[Param4]=@Param4";
                queryString = queryString + ",ApplicationItems.[Param5]=@Param5";
                queryString = queryString + " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                AjouteDebugSQL("TVTDashboardItemUpdate:" + queryString);
                SqlCommand myCommand = new SqlCommand(queryString);
                System.Data.SqlClient.SqlParameter nameParam = myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255);
                nameParam.Value = user.name;
                System.Data.SqlClient.SqlParameter Param1Param = myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
                Param1Param.Value = user.Param1;
                System.Data.SqlClient.SqlParameter Param2Param = myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
                Param2Param.Value = user.Param2;
                System.Data.SqlClient.SqlParameter Param3Param = myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000);
                Param3Param.Value = user.Param3;
                System.Data.SqlClient.SqlParameter Param4Param = myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000);
                Param4Param.Value = user.Param4;
                System.Data.SqlClient.SqlParameter Param5Param = myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000);
                Param5Param.Value = user.Param5;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("TVTDashboardUpdate error:" + e.Message);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
    }


    /// <summary>
    /// Saves a whole dashboard over one connection: each item in ldi with compteur 0 is inserted
    /// and gets its new id, the rest are updated, then each item in ldiD is deleted by compteur.
    /// Returns true when at least one insert ran, not when all writes succeeded. Example: one new
    /// and two stored items give true, while three stored items give false even when every update
    /// works.
    /// </summary>
    public Boolean TVTDashboardItemsUpdateAllSQL(TVTDashboard dashboard)
    {
        SqlConnection myConnection = null;
        Boolean res = false;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                // A null or empty ldi skips straight to the deletes without sending any command
                // for it.
                if (dashboard.ldi != null && dashboard.ldi.Count>0)
                {
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTDashboardItem user = dashboard.ldi[i];
                        string queryString;
                        SqlCommand myCommand;
                        // compteur 0 marks an item not yet stored. The dashboard column of a new
                        // row comes from the item's own dashboard field, not from the dashboard
                        // argument.
                        if (user.compteur == 0)
                        {
                            queryString = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES ";
                            queryString = queryString + "(";
                            queryString = queryString + "'" + user.dashboard.ToString() + "',";
                            queryString = queryString + "'" + user.type.ToString() + "',";
                            queryString = queryString + "'" + user.mid.ToString() + "',";
                            queryString = queryString + "'" + user.order.ToString() + "',";
                            queryString = queryString + "@name,";
                            queryString = queryString + "@Param1,";
                            queryString = queryString + "@Param2,";
                            queryString = queryString + "@Param3,";
                            queryString = queryString + "@Param4,";
                            queryString = queryString + "@Param5);";
                            myCommand = new SqlCommand(queryString);
                            SqlParameter nameParam = myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255);
                            nameParam.Value = user.name;
                            SqlParameter Param1Param = myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
                            Param1Param.Value = user.Param1;
                            SqlParameter Param2Param = myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
                            Param2Param.Value = user.Param2;
                            SqlParameter Param3Param = myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000);
                            Param3Param.Value = user.Param3;
                            SqlParameter Param4Param = myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000);
                            Param4Param.Value = user.Param4;
                            SqlParameter Param5Param = myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000);
                            Param5Param.Value = user.Param5;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // Same identity read as in TVTBookingEltAddSQL. It must run on this
                            // connection right after the insert so that the new compteur is
                            // written back into the item.
                            queryString = "Select @@Identity";
                            myCommand.CommandText = queryString;
                            user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            myCommand.Dispose();
                            // res is set on each insert and never reset, so an exception after an
                            // insert still returns true.
                            res = true;
                        }
                        else
                        {

                            queryString = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name";
                            queryString = queryString + ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                            queryString = queryString + ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                            queryString = queryString + ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                            queryString = queryString + ",ApplicationItems.[Param1]=@Param1";
                            queryString = queryString + ",ApplicationItems.[Param2]=@Param2";
                            queryString = queryString + ",ApplicationItems.[Param3]=@Param3";
                            queryString = queryString + ",ApplicationItems.[Param4]=@Param4";
                            queryString = queryString + ",ApplicationItems.[Param5]=@Param5";
                            queryString = queryString + " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                            AjouteDebugSQL("TVTDashboardItemUpdate:" + queryString);
                            myCommand = new SqlCommand(queryString);
                            System.Data.SqlClient.SqlParameter nameParam = myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255);
                            nameParam.Value = user.name;
                            System.Data.SqlClient.SqlParameter Param1Param = myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000);
                            Param1Param.Value = user.Param1;
                            System.Data.SqlClient.SqlParameter Param2Param = myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000);
                            Param2Param.Value = user.Param2;
                            System.Data.SqlClient.SqlParameter Param3Param = myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000);
                            Param3Param.Value = user.Param3;
                            System.Data.SqlClient.SqlParameter Param4Param = myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000);
                            Param4Param.Value = user.Param4;
                            System.Data.SqlClient.SqlParameter Param5Param = myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000);
                            Param5Param.Value = user.Param5;
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
                // Deletes run after all inserts and updates, so an item found in both ldi and ldiD
                // is first written, then deleted.
                if (dashboard.ldiD!=null && dashboard.ldiD.Count > 0)
                {
                    for (int i = 0; i < dashboard.ldiD.Count; i++)
                    {
                        TVTDashboardItem user = dashboard.ldiD[i];
                        // Each delete is its own command. An exception here stops the loop and
                        // leaves the later items in the table.
                        string queryString = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + user.compteur.ToString() + "));"; 
                        SqlCommand myCommand = new SqlCommand(queryString);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("TVTDashboardItemsUpdateAllCE error:" + e.Message);
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
        return res;
    }

    /// <summary>
    /// Deletes one ApplicationItems row by compteur over its own connection. A failure sets error
    /// but, unlike most methods here, writes nothing to the debug log.
    /// </summary>
    public void TVTDashboardItemDeleteSQL(int id)
    {
        SqlConnection myConnection = null;

        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                // id is an int, so the literal is plain digits. A value with no matching row
                // deletes nothing and is not reported.
                string queryString = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));"; 
                SqlCommand myCommand = new SqlCommand(queryString);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
    }

    /// <summary>
    /// Deletes every item whose dashboard column equals dashboard.compteur, in one statement. Only
    /// the table is changed: dashboard.ldi and ldiD keep their items and compteur values.
    /// </summary>
    public void TVTDashboardItemDeleteAllSQL(TVTDashboard dashboard)
    {
        SqlConnection myConnection = null;
        try
        {
            myConnection = new SqlConnection(myConnectionString);
            if (myConnection != null)
            {
                myConnection.Open();
                // Example: a dashboard with compteur 5 removes every row whose dashboard column is
                // 5, the same rows that getTVTDashboardItemListSQL(5) returns.
                string queryString = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));";
                SqlCommand myCommand = new SqlCommand(queryString);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        finally
        {
            if (myConnection != null)
            {
                if (myConnection.State == System.Data.ConnectionState.Open)
                    myConnection.Close();
                myConnection.Dispose();
            }
        }
    }

    }
}
