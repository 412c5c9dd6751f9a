/*
 * Stores and loads rows of three SQL Server tables, UniqueIDs, Computers and RoomEvents, for the
 * partial TVTToolsLocalDatabase class. Each method opens its own SqlConnection: queries use
 * myConnectionStringRead, while inserts, updates and deletes use myConnectionString. Every
 * exception is caught inside the method and its message is stored in the shared error field (often
 * also logged through TVT.AjouteDebug), and the finally block closes and disposes the connection,
 * so callers never see an exception. Reads map columns by ordinal into TVTComputer or
 * TVTRoomEventBDD objects and skip NULLs. The updateOrCreate methods choose an UPDATE when
 * compteur is non-zero and an INSERT otherwise, and each insert writes the new identity back into
 * compteur so a later call updates that row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns every value found at column ordinal 1 of UniqueIDs, in the order the reader
        /// yields them. On any failure it returns the ids collected before the failure, which may
        /// be an empty list, and never null.
        /// </summary>
        public List<int> getUniqueIdsSQL()
        {
            List<int> lstInt;
            lstInt = new List<int>();
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount;
            try
            {
                // A read connection string is used because this method only queries.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * makes the result depend on the table's physical column order,
                    // because the loop below picks column ordinal 1 as the id.
                    SqlCommand command = new SqlCommand("SELECT * FROM UniqueIDs;");
                    command.Connection = myConnection;
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        int uniqueId;
                        // If that column is NULL or not an int, GetInt32 throws. The loop stops
                        // there, the catch records the message, and the ids read so far are still
                        // returned.
                        uniqueId = reader.GetInt32(1);
                        lstInt.Add(uniqueId);
                    }
                    reader.Close();
                    reader.Dispose();
                }

            }
            catch (Exception ex)
            {
                // error is a field shared by all methods in this class, and each failure
                // overwrites it. Callers that need to detect a failure must inspect it right after
                // the call.
                error = ex.Message;
                TVT.AjouteDebug("getUniqueIdsSQL exception:" + error);
            }
            finally
            {
                // The close only runs when Open succeeded, but Dispose runs in every case,
                // including when Open threw.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return lstInt;
        }
        /// <summary>
        /// Draws a six-digit random number that is not yet in UniqueIDs, inserts it together with
        /// userId, and returns it. Because Next excludes its upper bound, the value lies in
        /// 100000..999998. The number is returned even when the insert fails, since
        /// createUniqueID1SQL swallows its own exceptions.
        /// </summary>
        public int createUniqueIDSQL(int userId)
        {
            // Le générateur de nombres pseudo-aléatoires est une initialisation en dehors du tirage. 
            // Appelez Random pour améliorer les performances si vous générez 
            // plusieurs nombres aléatoires.
            int uniqueId = 0;
            // Each call builds a new Random seeded from the system clock, so two calls in quick
            // succession can produce the same sequence. Only the Contains check below keeps the
            // result distinct from stored ids.
            Random r = new Random();
            // Récupérer la liste des Id
            List<int> lstId = getUniqueIdsSQL();
            try
            {
                // An empty list, which is also what a failed read returns, takes the first branch:
                // one number is drawn with no comparison against existing ids.
                if ((lstId == null) || (lstId.Count == 0))
                {
                    uniqueId = r.Next(100000, 999999);
                }
                else
                {
                    // The loop redraws until the value is absent from the list, and Contains scans
                    // the whole list on each draw. For example, with 450000 ids already stored,
                    // about half the draws collide, so on average two draws are needed.
                    do
                    {
                        // verifier que n'existe pas dans la liste
                        uniqueId = r.Next(100000, 999999);
                    }
                    while (lstId.Contains(uniqueId));
                }
                // save in DB: uniqueId, userId
                createUniqueID1SQL(uniqueId, userId);
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("createUniqueIDSQL exception:" + error);
            }
            return (uniqueId);
        }
        /// <summary>
        /// Inserts one (uniqueId, userId) row through the write connection. Both integers are
        /// written into the SQL as quoted text, so SQL Server converts '123456' to the column type.
        /// A failure is only logged and does not set error.
        /// </summary>
        public void createUniqueID1SQL(int Id, int userId)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    {
                        myConnection.Open();
                        // For Id 123456 and userId 7, this builds INSERT INTO
                        // UniqueIDs([uniqueId],[userId]) VALUES ('123456','7');
                        SqlCommand sqlcommand = new SqlCommand("INSERT INTO UniqueIDs([uniqueId],[userId]) VALUES (" + "'" + Id + "'," + "'" + userId + "');");
                        sqlcommand.Connection = myConnection;
                        sqlcommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("createUniqueID1SQL error=" + ex.Message);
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

        /*************************************************************
         *                  Computers
         *************************************************************/
        // mode: 1: compteur
        // mode: 2: PCName 
        // mode: 3: MAC
        // mode: 4: compteurEVW
        // other: all computers

        public List<TVTComputer> getTVTComputersSQL(int id, string name, int mode)
        {
            // Only modes 1 and 4 use id, and only modes 2 and 3 use name. Any other mode, for
            // example 0, returns every computer ordered by PCName. No match, or a failure, gives
            // an empty or partly filled list, never null.
            List<TVTComputer> lstComputers;
            lstComputers = new List<TVTComputer>();
            
            // Masking with Int32.MaxValue clears the sign bit, so start and the later reading are
            // both non-negative; the subtraction below yields the elapsed milliseconds.
            int start = System.Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            try
            {
                // bName records whether the chosen SQL text contains @name, so that the parameter
                // is added only for the PCName and MAC lookups.
                Boolean bName = false;
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string string1 = "";
                    switch (mode)
                    {
                        case 1: // Compteur
                            {
                                // For modes 1 and 4 the integer id is written straight into the
                                // text. For example, id 42 gives ...WHERE Computers.compteur=42;
                                string1 = "SELECT * FROM Computers WHERE Computers.compteur=" + id.ToString() + ";";
                                break;
                            }
                        case 2: // Name
                            {

                                string1 = "SELECT * FROM Computers WHERE Computers.PCName=@name;";
                                bName = true;
                                break;
                            }
                        case 3: // MacAdress
                            {
                                string1 = "SELECT * FROM Computers WHERE Computers.MAC=@name;";
                                bName = true;
                                break;
                            }
                        case 4: // compteurEVW
                            {
                                string1 = "SELECT * FROM Computers WHERE Computers.compteurEVW=" + id.ToString() + ";";
                                break;
                            }
                        default: // all
                            {
                                string1 = "SELECT * FROM Computers ORDER BY Computers.PCName;";
                                break;
                            }
                    }
                    // recupere id de user
                    SqlCommand sqlcommand2 = new SqlCommand(string1);
                    sqlcommand2.Connection = myConnection;
                    if (bName)
                    {
                        // A null name is sent as an empty string, so it matches rows whose PCName
                        // or MAC is '' and not rows where that column is NULL.
                        sqlcommand2.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 4000).Value = name ?? "";
                    }
                    System.Data.SqlClient.SqlDataReader reader2 = sqlcommand2.ExecuteReader();
                    while (reader2.Read())
                    {
                        // Columns are read by ordinal in the order compteur, company_ID, PCName,
                        // type, machineCode, MAC, Level, Param1..Param5, lastModified,
                        // compteurEVW, dateCommande, dateFinGarantie, numeroSerie, numeroCommande,
                        // site, state. A NULL column leaves that property at its TVTComputer
                        // default.
                        TVTComputer comp = new TVTComputer();
                        // If the table's column order or types differ from this mapping, the
                        // matching Get call throws. The catch below then keeps the computers
                        // already added.
                        if (!reader2.IsDBNull(0))
                            comp.compteur = reader2.GetInt32(0);
                        if (!reader2.IsDBNull(1))
                            comp.company_ID = reader2.GetInt32(1);
                        if (!reader2.IsDBNull(2))
                            comp.PCName = reader2.GetString(2);
                        if (!reader2.IsDBNull(3))
                            comp.type = reader2.GetInt32(3);
                        if (!reader2.IsDBNull(4))
                            comp.machineCode = reader2.GetString(4);
                        if (!reader2.IsDBNull(5))
                            comp.MAC = reader2.GetString(5);
                        if (!reader2.IsDBNull(6))
                            comp.Level = reader2.GetInt32(6);
                        if (!reader2.IsDBNull(7))
                            comp.Param1 = reader2.GetString(7);
                        if (!reader2.IsDBNull(8))
                            comp.Param2 = reader2.GetString(8);
                        if (!reader2.IsDBNull(9))
                            comp.Param3 = reader2.GetString(9);
                        if (!reader2.IsDBNull(10))
                            comp.Param4 = reader2.GetString(10);
                        if (!reader2.IsDBNull(11))
                            comp.Param5 = reader2.GetString(11);
                        if (!reader2.IsDBNull(12))
                            comp.lastModified = reader2.GetDateTime(12);
                        if (!reader2.IsDBNull(13))
                            comp.compteurEVW = reader2.GetInt32(13);
                        if (!reader2.IsDBNull(14))
                            comp.dateCommande = reader2.GetDateTime(14);
                        if (!reader2.IsDBNull(15))
                            comp.dateFinGarantie = reader2.GetDateTime(15);
                        if (!reader2.IsDBNull(16))
                            comp.numeroSerie = reader2.GetString(16);
                        if (!reader2.IsDBNull(17))
                            comp.numeroCommande = reader2.GetString(17);
                        if (!reader2.IsDBNull(18))
                            comp.site = reader2.GetString(18);
                        if (!reader2.IsDBNull(19))
                            comp.state = reader2.GetInt32(19);
                        lstComputers.Add(comp);
                    }
                    reader2.Close();
                    reader2.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this logs the bare message with no method name in
                // front of it.
                error = ex.Message;
                TVT.AjouteDebug(error);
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
            // The duration covers connecting, querying and mapping, and is logged only when
            // TVT.traceDuration is set.
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getTVTComputers: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
            return (lstComputers);
        }
        /// <summary>
        /// compteur 0 means the computer has no row yet. The insert path passes user.company_ID,
        /// and afterwards compteur holds the new identity, so calling this again with the same
        /// object updates the row.
        /// </summary>
        public void updateOrCreateTVTComputersSQL(TVTComputer user)
        {
            if (user.compteur != 0)
            {
                TVTComputerUpdateSQL(user);
            }
            else
            {
                TVTComputerdAddSQL(user, user.company_ID);
            }
        }
        /// <summary>
        /// Overwrites every column except compteur and company_ID in the row whose Compteur equals
        /// user.compteur. When no row has that value, zero rows change and no error is recorded.
        /// Integers are written into the text as quoted values; strings and dates are sent as
        /// parameters.
        /// </summary>
        public void TVTComputerUpdateSQL(TVTComputer user)
        {
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand updateCommand = new SqlCommand("UPDATE Computers SET Computers.[PCName]=@name" +
                        ",Computers.[type]='" + user.type.ToString() + "'" +
                        ",Computers.[machineCode]=@machineCode" +
                        ",Computers.[MAC]=@MAC" +
                        ",Computers.[Level]='" + user.Level.ToString() + "'" +
                        ",Computers.[state]='" + user.state.ToString() + "'" +
                        ",Computers.[lastModified]=@maDate" +
                        ",Computers.[compteurEVW]='" + user.compteurEVW.ToString() + "'" +
                        ",Computers.[dateCommande]=@maDate1" +
                        ",Computers.[dateFinGarantie]=@maDate2" +
                        ",Computers.[numeroSerie]=@numeroSerie" +
                        ",Computers.[numeroCommande]=@numeroCommande" +
                        ",Computers.[site]=@site" +
                        ",Computers.[Param1]=@Param1" +
                        ",Computers.[Param2]=@Param2" +
                        ",Computers.[Param3]=@Param3" +
                        ",Computers.[Param4]=@Param4" +
                        ",Computers.[Param5]=@Param5" +
                        " WHERE ((Computers.Compteur)=" + user.compteur.ToString() + ");");

                    // SqlClient treats a parameter whose Value is null as not supplied. A null
                    // string property therefore makes ExecuteNonQuery throw, and the message ends
                    // up in error; a column is cleared to NULL only if the property holds
                    // DBNull.Value.
                    updateCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.PCName;
                    updateCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = user.machineCode;
                    updateCommand.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255).Value = user.MAC;
                    // lastModified always receives the local time at which the update runs, never
                    // user.lastModified.
                    updateCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                    // SqlDbType.DateTime only accepts dates from 1753 onward. An unset DateTime
                    // (0001-01-01) in dateCommande or dateFinGarantie makes the command fail.
                    updateCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.dateCommande;
                    updateCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = user.dateFinGarantie;
                    updateCommand.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroSerie;
                    updateCommand.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroCommande;
                    updateCommand.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, 255).Value = user.site;
                    updateCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    updateCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    updateCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    updateCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    updateCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTComputerUpdateSQL: error:" + error);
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTComputerUpdate: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes the Computers row whose compteur equals id; dirType takes no part in the
        /// statement. Failures set error but, unlike the update, are not written to the debug log.
        /// </summary>
        public void TVTComputerDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand updateCommand = new SqlCommand("DELETE FROM Computers WHERE (((Computers.compteur)=" + id.ToString() + "));");
                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTComputerDelete: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts a new Computers row and then stores its identity value in user.compteur.
        /// company_ID comes from the argument, not from user.company_ID. If the insert fails,
        /// compteur keeps its previous value and error holds the message.
        /// </summary>
        public void TVTComputerdAddSQL(TVTComputer user, int company_ID)
        {
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                // on cree le user es BDD
                // on reouvre la base
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The 19 names in this column list must stay in the same order as the 19
                    // values appended below; adding a column means adding it to both.
                    String projectSQL = "INSERT INTO Computers([company_ID],[PCName],[type],[machineCode],[MAC],[Level],[state],[lastModified],[compteurEVW],[dateCommande],[dateFinGarantie],[numeroSerie],[numeroCommande],[site],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    projectSQL += "'" + company_ID.ToString() + "',";
                    projectSQL += "@name,";
                    projectSQL += "'" + user.type.ToString() + "',";
                    projectSQL += "@machineCode,";
                    projectSQL += "@MAC,";
                    projectSQL += "'" + user.Level.ToString() + "',";
                    projectSQL += "'" + user.state.ToString() + "',";
                    projectSQL += "@maDate,";
                    projectSQL += "'" + user.compteurEVW.ToString() + "',";
                    projectSQL += "@maDate1,";
                    projectSQL += "@maDate2,";
                    projectSQL += "@numeroSerie,";
                    projectSQL += "@numeroCommande,";
                    projectSQL += "@site,";
                    projectSQL += "@Param1,";
                    projectSQL += "@Param2,";
                    projectSQL += "@Param3,";
                    projectSQL += "@Param4,";
                    projectSQL += "@Param5);";

                    SqlCommand updateCommand = new SqlCommand(projectSQL);

                    updateCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.PCName;
                    updateCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = user.machineCode;
                    updateCommand.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255).Value = user.MAC;
                    // lastModified is set to the insertion time, as in the update. The same 1753
                    // lower limit applies to the other two dates.
                    updateCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = System.DateTime.Now;
                    updateCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.dateCommande;
                    updateCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = user.dateFinGarantie;
                    updateCommand.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroSerie;
                    updateCommand.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroCommande;
                    updateCommand.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, 255).Value = user.site;

                    updateCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    updateCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    updateCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    updateCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    updateCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    // Select @@Identity must run on this same open connection, right after the
                    // INSERT, because it returns the last identity value generated on that
                    // connection. The command object is reused, so the parameters stay attached
                    // even though the new text does not use them.
                    projectSQL = "Select @@Identity";
                    updateCommand.CommandText = projectSQL;
                    // @@Identity comes back as a numeric value, which Convert.ToInt32 turns into
                    // the int compteur. For example, after the 57th row is inserted, user.compteur
                    // becomes 57.
                    user.compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTComputerAdd: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
        /*************************************************************
         *  TVTRoomEventBDD
         *************************************************************/
        // mode: 0: compteur
        // mode: 1: roomId
        // mode: 2: eventId
        // mode: 3: bookingId
        public List<TVTRoomEventBDD> getTVTRoomEventsSQL(int id, string eventId, int mode)
        {
            // Modes 0, 1 and 3 filter on the integer id, and mode 2 filters on the eventId string.
            // No other mode has a case, so string1 stays empty, ExecuteReader throws on the empty
            // command text, and an empty list is returned with error set.
            List<TVTRoomEventBDD> roomEvents = new List<TVTRoomEventBDD>();
            
            int start = System.Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            try
            {
                // bEventId controls whether @eventId is attached. It is also set for mode 3, whose
                // text does not reference the parameter.
                Boolean bEventId = false;
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string string1 = "";
                    switch (mode)
                    {
                        case 0: // Compteur
                            {
                                string1 = "SELECT * FROM RoomEvents WHERE RoomEvents.compteur=" + id.ToString() + ";";
                                break;
                            }
                        case 1: // RoomId
                            {
                                string1 = "SELECT * FROM RoomEvents WHERE RoomEvents.roomId=" + id.ToString() + ";";
                                break;
                            }
                        case 2: // eventId
                            {
                                string1 = "SELECT * FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                                bEventId = true;
                                break;
                            }
                        case 3: // BookingId
                            {
                                string1 = "SELECT * FROM RoomEvents WHERE RoomEvents.bookingId=" + id.ToString() + ";";
                                bEventId = true;
                                break;
                            }
                    }
                    SqlCommand sqlcommand = new SqlCommand(string1);
                    sqlcommand.Connection = myConnection;

                    if (bEventId)
                    {
                        // A null eventId is sent as DBNull. An '=' comparison with NULL is not
                        // true for any row under SQL Server's default settings, so a null eventId
                        // finds nothing.
                        sqlcommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = (object)eventId ?? DBNull.Value;
                    }

                    SqlDataReader reader = sqlcommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // Columns are read by ordinal in the order compteur, roomId, eventId,
                        // status, author, authorId, StartDate, EndDate, CreatedDate,
                        // lastModifiedDate, lastModifiedBy, lastModifiedId, Param1..Param5,
                        // bookingId, siteId, siteName, roomName. A NULL column leaves that
                        // property at its default.
                        TVTRoomEventBDD roomEvent = new TVTRoomEventBDD();
                        if (!reader.IsDBNull(0))
                            roomEvent.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1))
                            roomEvent.roomId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2))
                            roomEvent.eventId = reader.GetString(2);
                        if (!reader.IsDBNull(3))
                            roomEvent.status = reader.GetInt32(3);
                        if (!reader.IsDBNull(4))
                            roomEvent.author = reader.GetString(4);
                        if (!reader.IsDBNull(5))
                            roomEvent.authorId = reader.GetInt32(5);
                        if (!reader.IsDBNull(6))
                            roomEvent.StartDate = reader.GetDateTime(6);
                        if (!reader.IsDBNull(7))
                            roomEvent.EndDate = reader.GetDateTime(7);
                        if (!reader.IsDBNull(8))
                            roomEvent.CreatedDate = reader.GetDateTime(8);
                        if (!reader.IsDBNull(9))
                            roomEvent.lastModifiedDate = reader.GetDateTime(9);
                        if (!reader.IsDBNull(10))
                            roomEvent.lastModifiedBy = reader.GetString(10);
                        if (!reader.IsDBNull(11))
                            roomEvent.lastModifiedId = reader.GetInt32(11);
                        if (!reader.IsDBNull(12))
                            roomEvent.Param1 = reader.GetString(12);
                        if (!reader.IsDBNull(13))
                            roomEvent.Param2 = reader.GetString(13);
                        if (!reader.IsDBNull(14))
                            roomEvent.Param3 = reader.GetString(14);
                        if (!reader.IsDBNull(15))
                            roomEvent.Param4 = reader.GetString(15);
                        if (!reader.IsDBNull(16))
                            roomEvent.Param5 = reader.GetString(16);
                        if (!reader.IsDBNull(17))
                            roomEvent.bookingId = reader.GetInt32(17);
                        if (!reader.IsDBNull(18))
                            roomEvent.siteId = reader.GetInt32(18);
                        if (!reader.IsDBNull(19))
                            roomEvent.siteName = reader.GetString(19);
                        if (!reader.IsDBNull(20))
                            roomEvent.roomName = reader.GetString(20);
                        roomEvents.Add(roomEvent);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // As in the computer query, a failure part-way through the loop still returns the
                // events mapped before it.
                error = ex.Message;
                TVT.AjouteDebug(error);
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("getTVTRoomEvent duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
            return (roomEvents);
        }
        /// <summary>
        /// A non-zero compteur updates that row directly. Otherwise the method looks the event up
        /// by eventId (mode 2) so that one eventId does not get a second row; only when nothing is
        /// found does it insert. A failed lookup returns an empty list and so also leads to an
        /// insert.
        /// </summary>
        public void updateOrCreateTVTRoomEventsSQL(TVTRoomEventBDD user)
        {
            // title is only logged here; none of the SQL in these methods reads or writes it.
            TVT.AjouteDebug("updateOrCreateTVTRoomEventsSQL " + user.title + " compteur=" + user.compteur.ToString());
            if (user.compteur != 0)
            {
                TVTRoomEventUpdateSQL(user);
            }
            else
            {
                // check that eventId not exist in DB
                List<TVTRoomEventBDD> lstEvents = getTVTRoomEventsSQL(0, user.eventId, 2);
                if ((lstEvents != null) && (lstEvents.Count > 0))
                {
                    TVT.AjouteDebug("updateOrCreateTVTRoomEventsSQL found");
                    // cet eventId deja en BDD => update
                    user.compteur = lstEvents[0].compteur;
                    TVTRoomEventUpdateSQL(user);
                }
                else
                {
                    TVT.AjouteDebug("updateOrCreateTVTRoomEventsSQL not found");
                    TVTRoomEventAddSQL(user);
                }
            }
        }
        /// <summary>
        /// Updates status, author, authorId, StartDate, EndDate, the three lastModified columns and
        /// Param1..Param5 of the row whose Compteur equals user.compteur. roomId, eventId,
        /// bookingId, siteId, siteName, roomName and CreatedDate are left as stored.
        /// lastModifiedDate is taken from the object, not from the clock.
        /// </summary>
        public void TVTRoomEventUpdateSQL(TVTRoomEventBDD user)
        {
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string string1 = "UPDATE RoomEvents SET ";
                    string1 += "RoomEvents.[status]='" + user.status.ToString() + "'";
                    string1 += ",RoomEvents.[author]=@author";
                    string1 += ",RoomEvents.[authorId]='" + user.authorId.ToString() + "'";
                    // Because the dates are passed as typed DateTime parameters, no
                    // locale-formatted date text appears in the SQL.
                    string1 += ",RoomEvents.[StartDate]=@StartDate"; // issue pour dateTime en SQL with date au format local americain MM/dd/yyy incompatible
                    string1 += ",RoomEvents.[EndDate]=@EndDate";
                    string1 += ",RoomEvents.[lastModifiedDate]=@lastModifiedDate";
                    string1 += ",RoomEvents.[lastModifiedBy]=@lastModifiedBy";
                    string1 += ",RoomEvents.[lastModifiedId]='" + user.lastModifiedId.ToString() + "'";
                    string1 += ",RoomEvents.[Param1]=@Param1";
                    string1 += ",RoomEvents.[Param2]=@Param2";
                    string1 += ",RoomEvents.[Param3]=@Param3";
                    string1 += ",RoomEvents.[Param4]=@Param4";
                    string1 += ",RoomEvents.[Param5]=@Param5";
                    string1 += " WHERE ((RoomEvents.Compteur)=" + user.compteur.ToString() + ");";

                    // The logged text shows the placeholder names and the inlined integers, not
                    // the values of the parameters.
                    TVT.AjouteDebug("TVTRoomEventBDDUpdateSQL:" + string1);

                    SqlCommand updateCommand = new SqlCommand(string1);

                    updateCommand.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    // The null and date-range rules of the computer update apply here too: a null
                    // author, lastModifiedBy or Param, or a date before 1753, makes the update
                    // fail and set error.
                    updateCommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    updateCommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    updateCommand.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    updateCommand.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;


                    updateCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    updateCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    updateCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    updateCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    updateCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    
                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTRoomEventBDDUpdateSQL: error:" + error);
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTRoomEventBDDUpdate: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
        // mode: 0: compteur
        // mode: 1: bookingId
        // mode: 2: eventId
        public void TVTRoomEventDeleteSQL(int id, string eventId, int mode)
        {
            // Any mode other than 1 or 2, including 0, deletes by compteur. Mode 1 removes every
            // row of that bookingId at once. The log lines of this method carry the
            // TVTComputerDelete label.
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                TVT.AjouteDebug("TVTComputerDelete mode=" + mode.ToString() + " eventId=" + eventId);
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myCommand;
                    switch (mode)
                    {
                        case 1: // bookingId
                            {
                                myCommand = "DELETE FROM RoomEvents WHERE (((RoomEvents.bookingId)=" + id.ToString() + "));";
                                break;
                            }
                        case 2: // eventId
                            {
                                // For mode 2, a null eventId becomes DBNull, so the comparison
                                // matches no row and nothing is deleted.
                                myCommand = "DELETE FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                                break;
                            }
                        default:
                        {
                            myCommand = "DELETE FROM RoomEvents WHERE (((RoomEvents.compteur)=" + id.ToString() + "));";
                            break;
                        }
                    }
                    SqlCommand updateCommand = new SqlCommand(myCommand);
                    // @eventId is attached in every mode. Only the mode 2 text refers to it.
                    updateCommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = (object)eventId ?? DBNull.Value;

                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                TVT.AjouteDebug("TVTComputerDelete: exception: "+ex.Message);
                error = ex.Message;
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTComputerDelete: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts a RoomEvents row from the object's fields and stores the new identity in
        /// user.compteur. On failure, error is set without any debug log and compteur keeps its old
        /// value.
        /// </summary>
        public void TVTRoomEventAddSQL(TVTRoomEventBDD user)
        {
            SqlConnection myConnection = null;
            int start = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                // on cree le user es BDD
                // on reouvre la base
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The 20 names in this column list match the 20 values appended below,
                    // position by position.
                    String projectSQL = "INSERT INTO RoomEvents([bookingId],[siteId],[roomId],[eventId],[status],[author],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[siteName],[roomName],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    projectSQL += "'" + user.bookingId.ToString() + "',";
                    projectSQL += "'" + user.siteId.ToString() + "',";
                    projectSQL += "'" + user.roomId.ToString() + "',";
                    projectSQL += "@eventId,";
                    projectSQL += "'" + user.status.ToString() + "',";
                    projectSQL += "@author,";
                    projectSQL += "'" + user.authorId.ToString() + "',";
                    projectSQL += "@StartDate,";
                    projectSQL += "@EndDate,";
                    projectSQL += "@CreatedDate,";
                    projectSQL += "@lastModifiedDate,";
                    projectSQL += "@lastModifiedBy,";
                    projectSQL += "'" + user.lastModifiedId.ToString() + "',";
                    projectSQL += "@siteName,";
                    projectSQL += "@roomName,";
                    projectSQL += "@Param1,";
                    projectSQL += "@Param2,";
                    projectSQL += "@Param3,";
                    projectSQL += "@Param4,";
                    projectSQL += "@Param5);";

                    SqlCommand updateCommand = new SqlCommand(projectSQL);

                    // Unlike the lookup and delete methods, this passes eventId without mapping
                    // null to DBNull. A null eventId, like any other null string here, makes the
                    // insert throw.
                    updateCommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = user.eventId;
                    updateCommand.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    updateCommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    updateCommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    // CreatedDate is written only by this insert, since the update leaves that
                    // column untouched.
                    updateCommand.Parameters.Add("@CreatedDate", System.Data.SqlDbType.DateTime).Value = user.CreatedDate;
                    updateCommand.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    updateCommand.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;

                    updateCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    updateCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    updateCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    updateCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    updateCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    updateCommand.Parameters.Add("@siteName", System.Data.SqlDbType.NVarChar, 512).Value = user.siteName;
                    updateCommand.Parameters.Add("@roomName", System.Data.SqlDbType.NVarChar, 512).Value = user.roomName;

                    updateCommand.Connection = myConnection;
                    updateCommand.ExecuteNonQuery();
                    // As in the computer insert, the identity query must run on the same
                    // connection after the INSERT. Its result is converted to int and stored in
                    // compteur.
                    projectSQL = "Select @@Identity";
                    updateCommand.CommandText = projectSQL;
                    user.compteur = Convert.ToInt32(updateCommand.ExecuteScalar());

                    updateCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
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
            if (TVT.traceDuration == true)
            {
                int durationInMilliSeconds = (System.Environment.TickCount & Int32.MaxValue) - start;
                TVT.AjouteDebug("TVTRoomEventAdd: duration of SQL: " + durationInMilliSeconds.ToString() + "ms");
            }
        }
    }
}
