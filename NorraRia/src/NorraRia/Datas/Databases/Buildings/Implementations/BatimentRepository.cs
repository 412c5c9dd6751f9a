/*
 * Reads, writes and deletes Site rows in SQL Server, and assembles each site with its resources,
 * IPX800 boards, sensors, rooms and floors by calling the injected child repositories.
 * GetBatimentsAsync loads the site rows first. It then loads resources on the same connection and
 * the other children through their own repositories, and last it links sensors to rooms. The write
 * methods either open a short-lived connection for each call or work on a connection the caller
 * has already opened, and the insert paths read the new key back with @@Identity on that same
 * connection before rooms are written. Caught exceptions are logged and their message is kept in
 * the error field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using TVScheduler = QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Buildings.Interfaces;
using NorraRia.Datas.Databases.Resources.Interfaces;
using NorraRia.Datas.Databases.Sensors.Interfaces;

namespace NorraRia.Datas.Databases.Buildings.Implementations;

/// <summary>
/// Repository for Site rows and the floors, rooms, resources, sensors and IPX800 boards hung off
/// them. Every public method catches its own exceptions, logs them and returns a default, except
/// the update and delete of a site on the caller's connection, which pass the failure on.
/// </summary>
public class BatimentRepository : IBatimentRepository
{
    /// <summary>
    /// Used to open the connection for every write; reads go through _connectionStringRead.
    /// </summary>
    private readonly string _connectionString;
    private readonly string _connectionStringRead;
    private readonly ILogger<BatimentRepository> _logger;
    private readonly IRessourceRepository _ressourceRepository;
    private readonly IIPX800Repository _ipx800Repository;
    private readonly ICapteurRepository _capteurRepository;
    private readonly IRoomRepository _roomRepository;
    private readonly IFloorRepository _floorRepository;
    /// <summary>
    /// Each catch block overwrites this with the exception message, and it is read only to build
    /// the log text right after. Between calls it holds whatever the last failure left.
    /// </summary>
    private string error = "";

    public BatimentRepository(
        ITVToolsConfiguration tvToolsConfiguration,
        ILogger<BatimentRepository> logger,
        IRessourceRepository ressourceRepository,
        IIPX800Repository ipx800Repository,
        ICapteurRepository capteurRepository,
        IRoomRepository roomRepository,
        IFloorRepository floorRepository)
    {
        // The configured connection string is required, and a null value stops construction, as
        // does any null dependency below.
        _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException("ConnectionString");
        // Reads and writes use the same connection string.
        _connectionStringRead = _connectionString;
        _logger = logger ?? throw new ArgumentNullException("logger");
        _ressourceRepository = ressourceRepository ?? throw new ArgumentNullException("ressourceRepository");
        _ipx800Repository = ipx800Repository ?? throw new ArgumentNullException("ipx800Repository");
        _capteurRepository = capteurRepository ?? throw new ArgumentNullException("capteurRepository");
        _roomRepository = roomRepository ?? throw new ArgumentNullException("roomRepository");
        _floorRepository = floorRepository ?? throw new ArgumentNullException("floorRepository");
    }

    /// <summary>
    /// Logs at error level even for plain diagnostic text such as the SQL of an update, so every
    /// message from this class appears at the error level.
    /// </summary>
    private void AjouteDebugSQL(string message)
    {
        _logger.LogError(message);
    }

    /// <summary>
    /// Tests one bit of val, counting from 0 at the least significant end. For example, val 6
    /// (binary 110) with numByte 1 gives mask 2 and returns true, while numByte 0 gives mask 1 and
    /// returns false.
    /// </summary>
    private bool GetBitFromValue(int val, int numByte)
    {
        int mask = 1 << numByte;
        return (val & mask) != 0;
    }

    /// <summary>
    /// Returns the sites of a booking element (mode 0), or the site whose compteur equals
    /// bookingElt (any other mode), each filled with its children. An empty list means no rows or a
    /// failure before the first row was read. If reading fails partway, the rows read so far come
    /// back without IPX800s, sensors, rooms or floors.
    /// </summary>
    public async Task<List<TVScheduler.Batiment>> GetBatimentsAsync(int bookingElt, int mode)
    {
        var sites = new List<TVScheduler.Batiment>();
        using SqlConnection myConnection = new SqlConnection(_connectionStringRead);
        bool loaded = false;
        try
        {
            await myConnection.OpenAsync();
            string query;
            // Mode 0 matches the bookingElt column and sorts by name. Other modes match the
            // compteur column, the same column every update and delete in this class uses as the
            // site key.
            if (mode == 0)
            {
                query = "SELECT * FROM Site WHERE ((Site.bookingElt)=@id) ORDER BY Site.name;";
            }
            else
            {
                query = "SELECT * FROM Site WHERE ((Site.compteur)=@id);";
            }

            using (SqlCommand myCommand = new SqlCommand(query, myConnection))
            {
                // The one parameter serves both queries: a booking element id in mode 0, a site
                // key otherwise.
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = bookingElt;
                using (SqlDataReader myReader = await myCommand.ExecuteReaderAsync())
                {
                    while (await myReader.ReadAsync())
                    {
                        var site = new TVScheduler.Batiment();
                        // Columns are read by position 0 to 14, so this depends on the column
                        // order that SELECT * returns for Site. A null column leaves the property
                        // at its default.
                        if (!myReader.IsDBNull(0))
                            site.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            site.bookingElt = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            site.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3))
                            site.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4))
                            site.Flags1 = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            site.Flags2 = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6))
                            site.Param1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7))
                            site.Param2 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8))
                            site.Param3 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9))
                            site.Param4 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10))
                            site.Param5 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11))
                            site.capteurLastModified = myReader.GetDateTime(11);
                        if (!myReader.IsDBNull(12))
                            site.ubeeState = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13))
                            site.ubeeStateLastModified = myReader.GetDateTime(13);
                        if (!myReader.IsDBNull(14))
                            site.lastModifiedEvent = myReader.GetDateTime(14);
                        sites.Add(site);
                    }
                    // The reader must be closed before the resource repository runs its own
                    // command on myConnection, since a SqlConnection without multiple active
                    // result sets allows only one open reader.
                    myReader.Close();

                    if (sites.Count > 0)
                    {
                        for (int i = 0; i < sites.Count; i++)
                        {
                            // Resources are loaded on the still-open connection with the arguments
                            // 2 and 0. The value 2 is the same one DeleteAsync passes when
                            // removing a site's resources.
                            sites[i].ressources = await _ressourceRepository.GetRessourcesAsync(myConnection, sites[i].id, 2, 0);
                        }
                    }
                    // Set only when the query and every resource load have finished, and it gates
                    // the child loading below.
                    loaded = true;
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so the caller gets whatever is already in sites.
            error = ex.Message;
            AjouteDebugSQL("getBatimentCE: error=" + error);
        }

        // This block is outside the try, so an exception from the IPX800, sensor, room or floor
        // repositories reaches the caller instead of being logged here.
        if (loaded && sites.Count > 0)
        {
            for (int i = 0; i < sites.Count; i++)
            {
                var site = sites[i];
                // These calls get the site id and 0 but no connection, so each repository works
                // apart from myConnection.
                site.IPX800s = await _ipx800Repository.GetIPX800Async(site.id, 0);
                site.capteurs = await _capteurRepository.GetCapteursAsync(site.id, 0);
                site.Rooms = await _roomRepository.GetRoomsAsync(site.id, 0);
                // A null or empty room list is left as returned and gets no stamping.
                if (site.Rooms != null && site.Rooms.Count > 0)
                {
                    for (int r = 0; r < site.Rooms.Count; r++)
                    {
                        // Rooms are stamped with the booking element id read from the site row.
                        site.Rooms[r].idBElt = site.bookingElt;
                    }
                }
                site.Floors = await _floorRepository.GetFloorsAsync(site.id, 0);

                // Linking needs both sensors and rooms. A site lacking either keeps its rooms'
                // sensor ids as the room repository returned them.
                if (site.capteurs != null && site.capteurs.Count > 0 && site.Rooms != null && site.Rooms.Count > 0)
                {
                    for (int c = 0; c < site.capteurs.Count; c++)
                    {
                        var sensor = site.capteurs[c];
                        // A sensor becomes a room's idCapteur only if it names a non-zero room,
                        // has ctype 0 or 21, and has bit 1 of Flags set. For example, Flags 3
                        // (binary 11) qualifies and Flags 1 does not.
                        if (sensor.roomID != 0 && (sensor.ctype == 0 || sensor.ctype == 21) && GetBitFromValue(sensor.Flags, 1))
                        {
                            for (int r = 0; r < site.Rooms.Count; r++)
                            {
                                var room = site.Rooms[r];
                                if (room.id == sensor.roomID)
                                {
                                    // Only the first room with a matching id is updated, and a
                                    // later qualifying sensor for the same room overwrites an
                                    // earlier one.
                                    room.idCapteur = sensor.id;
                                    break;
                                }
                            }
                        }
                        // Unlike the check above, ctype 1 or 22 needs no flag bit and no non-zero
                        // roomID. A sensor with roomID 0 is linked only if some room has id 0.
                        if (sensor.ctype == 1 || sensor.ctype == 22)
                        {
                            for (int r = 0; r < site.Rooms.Count; r++)
                            {
                                var room = site.Rooms[r];
                                if (room.id == sensor.roomID)
                                {
                                    room.idCapteurLum = sensor.id;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        return sites;
    }

    /// <summary>
    /// Stamps capteurLastModified on the site whose compteur equals id. An id matching no row
    /// updates nothing and raises nothing.
    /// </summary>
    public async Task UpdateCapteurLastModifiedAsync(int id)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE Site SET Site.[capteurLastModified]=@maDate";
            query += " WHERE ((Site.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            // DateTime.Now is the local clock of the machine running this code, stored with SQL
            // datetime precision.
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQL1" + error);
        }
    }

    /// <summary>
    /// Writes to the IPX800 table, not Site: it sets state and stateLastModified for the board
    /// whose compteur equals id.
    /// </summary>
    public async Task UpdateIPX800LastModifiedAsync(int id, int state)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE IPX800 SET IPX800.[stateLastModified]=@maDate,IPX800.[state] = @state";
            query += " WHERE ((IPX800.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@state", SqlDbType.Int).Value = state;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("IPX800UpdateLastModifiedSQL1" + error);
        }
    }

    /// <summary>
    /// Stores the two input and two output values of one IPX800 board and stamps valsLastModified.
    /// The column names are used as they exist in the table.
    /// </summary>
    public async Task UpdateIPX800ValsAsync(int id, int i1, int i2, int o1, int o2)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE IPX800 SET IPX800.[valsLastModified]=@maDate,IPX800.[intput1] = @i1,IPX800.[intput2] = @i2,IPX800.[output1] = @o1,IPX800.[output2] = @o2";
            query += " WHERE ((IPX800.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@i1", SqlDbType.Int).Value = i1;
            myCommand.Parameters.Add("@i2", SqlDbType.Int).Value = i2;
            myCommand.Parameters.Add("@o1", SqlDbType.Int).Value = o1;
            myCommand.Parameters.Add("@o2", SqlDbType.Int).Value = o2;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("IPX800ValsLastModifiedSQL1" + error);
        }
    }

    /// <summary>
    /// Sets ubeeState and its timestamp on the Site row, following the same pattern as the other
    /// single-column updates, each on its own connection.
    /// </summary>
    public async Task UpdateUbeeLastModifiedAsync(int id, int state)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE Site SET Site.[ubeeStateLastModified]=@maDate,Site.[ubeeState] = @state";
            query += " WHERE ((Site.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@state", SqlDbType.Int).Value = state;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL1" + error);
        }
    }

    /// <summary>
    /// Only the timestamp changes here. UpdateAsync and UpdateAllAsync also set lastModifiedEvent
    /// as part of a full update.
    /// </summary>
    public async Task UpdateLastModifiedEventAsync(int id)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE Site SET Site.[lastModifiedEvent]=@maDate";
            query += " WHERE ((Site.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateLastModifiedEventSQL1" + error);
        }
    }

    /// <summary>
    /// Param5 is written only here and by the two add methods; the full updates and
    /// UpdateAllAsync's insert leave it alone.
    /// </summary>
    public async Task UpdateParam5Async(int id, string param5)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "UPDATE Site SET Site.[Param5]=@Param5";
            query += " WHERE ((Site.compteur)=@id);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = param5;
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateParam5SQL1" + error);
        }
    }

    /// <summary>
    /// Opens its own connection and delegates. The inner overload logs and rethrows, and this catch
    /// logs again and swallows the exception, so the failure is logged twice and never reaches the
    /// caller.
    /// </summary>
    public async Task UpdateAsync(TVScheduler.Batiment user)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            await UpdateAsync(myConnection, user);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("getBatimentCE: error=" + error);
        }
    }

    /// <summary>
    /// Expects myConnection to be open. Writes name, description, flags and Param1 to Param4 of the
    /// site keyed by user.id, then updates its resources on the same connection; bookingElt and
    /// Param5 are not written.
    /// </summary>
    public async Task UpdateAsync(SqlConnection myConnection, TVScheduler.Batiment user)
    {
        try
        {
            // metArgument runs before lastModified is set and faitArgument runs after it, and
            // every field written below is read after these calls.
            user.metArgument();
            user.lastModified = DateTime.Now;
            user.faitArgument();
            string query = "UPDATE Site SET Site.[name]=@name";
            query += ",Site.[Description]=@Description";
            query += ",Site.[Flags1]=@Flags1";
            query += ",Site.[Flags2]=@Flags2";
            query += ",Site.[Param1]=@Param1";
            query += ",Site.[Param2]=@Param2";
            query += ",Site.[Param3]=@Param3";
            query += ",Site.[Param4]=@Param4";
            query += ",Site.[lastModifiedEvent]=@maDate";
            query += " WHERE ((Site.compteur)=@id);";
            // The SQL text and Param1 are logged at error level on every call, not only on
            // failure.
            AjouteDebugSQL("BatimentUpdateSQL:" + query);
            AjouteDebugSQL("BatimentUpdateSQL Param1:" + user.Param1);
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
            myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
            myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
            myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
            myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
            myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
            // user.id must be the site's compteur. An id that matches no row updates nothing, and
            // the resource update still runs.
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
            await myCommand.ExecuteNonQueryAsync();
            // Resources are updated only if the Site update succeeded. A throw from either one is
            // logged below and passed on, so the site row can be changed while its resources are not.
            await _ressourceRepository.UpdateAllForBatimentAsync(myConnection, user);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateSQL error:" + error);
            // Passes the failure on to the caller that owns the connection.
            throw;
        }
    }

    /// <summary>
    /// Inserts a minimal site with only bookingElt, name and description, and returns its new key,
    /// or 0 if any step fails. No child rows are written.
    /// </summary>
    public async Task<int> InsertAsync(TVScheduler.Batiment bat)
    {
        int id = 0;
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            string query = "INSERT INTO Site([bookingElt],[name],[Description]) VALUES (";
            query += "@bookingElt,";
            query += "@name,";
            query += "@Description);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bat.bookingElt;
            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name;
            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = bat.description;
            await myCommand.ExecuteNonQueryAsync();
            // Reusing the same command keeps the identity query in the session that ran the
            // insert, which @@Identity needs. The earlier parameters stay attached but are not
            // referenced.
            myCommand.CommandText = "Select @@Identity";
            object newId = await myCommand.ExecuteScalarAsync();
            // @@Identity comes back as a SQL numeric, so Convert.ToInt32 turns the boxed decimal
            // into an int.
            id = Convert.ToInt32(newId);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
        }
        return id;
    }

    /// <summary>
    /// Saves every site in b.Batiments, inserting when id is 0 and updating otherwise. Returns true
    /// if at least one site was inserted; a null or empty list returns false without writing
    /// anything.
    /// </summary>
    public async Task<bool> UpdateAllAsync(TVScheduler.TVTBookingElt b)
    {
        bool isNew = false;
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            if (b.Batiments != null && b.Batiments.Count > 0)
            {
                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    var user = b.Batiments[i];
                    user.metArgument();
                    user.lastModified = DateTime.Now;
                    user.faitArgument();
                    SqlCommand myCommand;
                    string query;
                    if (user.id == 0)
                    {
                        // New sites take the booking element's id. Existing sites keep the
                        // bookingElt already on their row, since the update does not write it.
                        user.bookingElt = b.idBElt;
                        query = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4]) VALUES (";
                        query += "@bookingElt,";
                        query += "@name,";
                        query += "@Description,";
                        query += "@Flags1,";
                        query += "@Flags2,";
                        query += "@Param1,";
                        query += "@Param2,";
                        query += "@Param3,";
                        query += "@Param4);";
                        myCommand = new SqlCommand(query, myConnection);
                        myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = b.idBElt;
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                        myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                        myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        await myCommand.ExecuteNonQueryAsync();
                        myCommand.CommandText = "Select @@Identity";
                        object newId = await myCommand.ExecuteScalarAsync();
                        // The new key is written back onto the object, so a second call with the
                        // same list updates instead of inserting again.
                        user.id = Convert.ToInt32(newId);
                        isNew = true;
                    }
                    else
                    {
                        // Same column set as UpdateAsync, but resources are not touched here.
                        query = "UPDATE Site SET Site.[name]=@name";
                        query += ",Site.[Description]=@Description";
                        query += ",Site.[Flags1]=@Flags1";
                        query += ",Site.[Flags2]=@Flags2";
                        query += ",Site.[Param1]=@Param1";
                        query += ",Site.[Param2]=@Param2";
                        query += ",Site.[Param3]=@Param3";
                        query += ",Site.[Param4]=@Param4";
                        query += ",Site.[lastModifiedEvent]=@maDate";
                        query += " WHERE ((Site.compteur)=@id);";
                        AjouteDebugSQL("BatimentUpdateAllCE:" + query);
                        myCommand = new SqlCommand(query, myConnection);
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                        myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                        myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
                        await myCommand.ExecuteNonQueryAsync();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentUpdateAllCE error:" + error);
        }
        // An exception ends the loop. Sites before it are already saved, and isNew still reports
        // inserts done up to then.
        return isNew;
    }

    /// <summary>
    /// Deletes a site and everything hung off it through one new connection, and removes the site's
    /// resources only after the site row is gone. Any failure is logged and swallowed.
    /// </summary>
    public async Task DeleteAsync(int id)
    {
        using SqlConnection myConnection = new SqlConnection(_connectionString);
        try
        {
            await myConnection.OpenAsync();
            await DeleteAsync(myConnection, id);
            // Runs only if the inner DeleteAsync returned normally, since that method rethrows
            // when the Site delete fails.
            await _ressourceRepository.DeleteAllAsync(myConnection, id, 2);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("getBatimentCE: error=" + error);
        }
    }

    /// <summary>
    /// Removes rooms and floors on the caller's open connection, then sensors and IPX800 boards
    /// through their own repositories, and deletes the Site row last. The child deletes are outside
    /// the try, so a throw there skips the Site delete and reaches the caller unlogged.
    /// </summary>
    public async Task DeleteAsync(SqlConnection myConnection, int id)
    {
        await _roomRepository.DeleteAllBySiteAsync(myConnection, id);
        await _floorRepository.DeleteAllByBatimentAsync(myConnection, id);
        // The sensor and IPX800 deletes get only the site id, not the caller's connection.
        await _capteurRepository.DeleteAllByBatimentAsync(id);
        await _ipx800Repository.DeleteAllByBatimentAsync(id);
        try
        {
            string query = "DELETE FROM Site WHERE (((Site.compteur)=@id));";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            // A failure deleting the Site row is logged and passed on to the caller.
            error = ex.Message;
            AjouteDebugSQL("BatimentDeleteSQL error:" + error);
            throw;
        }
    }

    /// <summary>
    /// Inserts one site under bookingEltId on the caller's open connection, including Param5, then
    /// adds its rooms. Unlike UpdateAsync on a caller's connection, a failure here is logged and
    /// not rethrown, so the method returns normally.
    /// </summary>
    public async Task AddAsync(SqlConnection myConnection, TVScheduler.Batiment user, int bookingEltId)
    {
        try
        {
            user.metArgument();
            user.lastModified = DateTime.Now;
            user.faitArgument();
            // The bookingEltId argument replaces any bookingElt already on user.
            user.bookingElt = bookingEltId;
            string query = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
            query += "@bookingElt,";
            query += "@name,";
            query += "@Description,";
            query += "@Flags1,";
            query += "@Flags2,";
            query += "@Param1,";
            query += "@Param2,";
            query += "@Param3,";
            query += "@Param4,";
            query += "@Param5);";
            using SqlCommand myCommand = new SqlCommand(query, myConnection);
            myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = user.bookingElt;
            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
            myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
            myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
            myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
            myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
            myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
            myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
            myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
            await myCommand.ExecuteNonQueryAsync();
            myCommand.CommandText = "Select @@Identity";
            object newId = await myCommand.ExecuteScalarAsync();
            // user.id is set before the rooms are added, and the room repository receives this
            // same object.
            user.id = Convert.ToInt32(newId);
            await _roomRepository.AddAllForBatimentAsync(myConnection, user);
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("BatimentAddSQL: error:" + error);
        }
    }

    /// <summary>
    /// Inserts every site of b on the caller's open connection and adds each one's rooms before
    /// moving to the next. A null Batiments list or any failure is caught and logged, and sites
    /// inserted before the failure remain.
    /// </summary>
    public async Task AddAllAsync(SqlConnection myConnection, TVScheduler.TVTBookingElt b)
    {
        try
        {
            for (int i = 0; i < b.Batiments.Count; i++)
            {
                var user = b.Batiments[i];
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();
                user.bookingElt = b.idBElt;
                // modifs is cleared before the insert runs, so it stays false even if the insert
                // then fails.
                user.modifs = false;
                string query = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                query += "@bookingElt,";
                query += "@name,";
                query += "@Description,";
                query += "@Flags1,";
                query += "@Flags2,";
                query += "@Param1,";
                query += "@Param2,";
                query += "@Param3,";
                query += "@Param4,";
                query += "@Param5);";
                using (SqlCommand myCommand = new SqlCommand(query, myConnection))
                {
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = user.bookingElt;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                    myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    await myCommand.ExecuteNonQueryAsync();
                    myCommand.CommandText = "Select @@Identity";
                    object newId = await myCommand.ExecuteScalarAsync();
                    user.id = Convert.ToInt32(newId);
                    // b.Batiments[i] is the same object as user, now carrying its new key.
                    await _roomRepository.AddAllForBatimentAsync(myConnection, b.Batiments[i]);
                }
            }
        }
        catch (Exception ex)
        {
            // Logged and not rethrown, as in AddAsync.
            error = ex.Message;
            AjouteDebugSQL("BatimentAddAllSQL: error:" + error);
        }
    }
}
