/*
 * Stores and reads rows of the MediasDatabases2, Sequences, UniqueIDs, Computers and RoomEvents
 * tables in SQL Server. Each method opens its own SqlConnection, runs parameterized commands and
 * closes and disposes the connection in a finally block. Query-only methods use
 * myConnectionStringRead and methods that change data use myConnectionString. Failures are caught
 * rather than thrown, so callers get an empty or partial list, zero, false or an unchanged object;
 * the message goes to the shared error field, to AjouteDebugSQL or to the console, depending on
 * the method. The recordId flag on MediasDatabases2 supports a sweep: a non-1 SetFlag call resets
 * every flag, createTELREVEXMediasDatabases2SQL marks the wanted links, and delete mode 1 removes
 * the rows still at 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Mode picks the filter: 1 by mediaId, 2 by mediaId and databaseId together, 3 by
        /// databaseId, and any other value returns every row. Ids the chosen query does not name
        /// are ignored, so mode 3 with mediaId 7 and databaseId 4 matches every row with databaseId
        /// 4, whatever its mediaId. The result is a new list that is empty when nothing matches or
        /// the connection fails, and only partly filled if a failure happens partway through the
        /// read.
        /// </summary>
        public System.Collections.Generic.List<TELREVEXMediasDatabase> getTELREVEXMediasDatabases2SQL(int mediaId, int databaseId, int mode)
        {
            // The list is created before the try so that the method can still return it, empty or
            // partial, after a caught failure.
            System.Collections.Generic.List<TELREVEXMediasDatabase> medias = new System.Collections.Generic.List<TELREVEXMediasDatabase>();

            SqlConnection myConnection = null;

            try
            {
                // The read connection string is enough here, because this method only runs a
                // SELECT.
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";

                    switch (mode)
                    {
                        case 1:
                            myInsert = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@mediaId;";
                            break;

                        case 2:
                            myInsert = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@mediaId AND MediasDatabases2.databaseId=@databaseId;";
                            break;

                        case 3:
                            myInsert = "SELECT * FROM MediasDatabases2 WHERE MediasDatabases2.databaseId=@databaseId;";
                            break;

                        default:
                            myInsert = "SELECT * FROM MediasDatabases2;";
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;

                    // Each placeholder in the chosen text must get a bound value, or SQL Server
                    // rejects the command with an undeclared variable error. Modes 1 and 2
                    // therefore bind @mediaId, and modes 2 and 3 bind @databaseId.
                    if (mode == 1 || mode == 2)
                    {
                        myCommand.Parameters.Add("@mediaId", System.Data.SqlDbType.Int).Value = mediaId;
                    }
                    if (mode == 2 || mode == 3)
                    {
                        myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = databaseId;
                    }

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        TELREVEXMediasDatabase localUser = new TELREVEXMediasDatabase();

                        // Columns are read by ordinal, so this depends on the table keeping the
                        // order compteur, mediaId, dataBaseId, recordId. A NULL column leaves that
                        // field as the new object had it.
                        if (!reader.IsDBNull(0)) localUser.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) localUser.mediaId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) localUser.dataBaseId = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) localUser.recordId = reader.GetInt32(3);

                        medias.Add(localUser);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message stays in the shared error field until a later failure overwrites it.
                // It is also passed to the debug log without a method prefix.
                error = ex.Message;
              
                AjouteDebugSQL(error);
            }
            finally
            {
                // The connection is closed only if Open succeeded, but it is disposed in every
                // case where it was created, including after a failed Open.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }

            return medias;
        }
        /// <summary>
        /// Makes sure one link between mediaId and databaseId exists. It looks the link up with
        /// mode 2; when none is found it inserts one and returns true. Otherwise it returns false
        /// and, if setFlag is true, sets recordId to 1 on every matching row, so that a later
        /// delete in mode 1 keeps them. If duplicate links exist, all of them are flagged.
        /// </summary>
        public bool createTELREVEXMediasDatabases2SQL(int mediaId, int databaseId, bool setFlag = true)
        {
            System.Collections.Generic.List<TELREVEXMediasDatabase> mdb = getTELREVEXMediasDatabases2SQL(mediaId, databaseId, 2);
            // The getter never returns null, so in practice only the count matters. A failed
            // lookup also gives an empty list, and that case leads to an insert.
            if (mdb == null || mdb.Count == 0)
            {
                // True means an insert was attempted. TELREVEXMediasDatabase2AddSQL logs its
                // errors instead of throwing, so a failed insert still returns true here.
                TELREVEXMediasDatabase2AddSQL(mediaId, databaseId);
                return true;
            }
            else
            {
                if (setFlag)
                {
                    for (int i = 0; i < mdb.Count; i++)
                    {
                        // Each row is flagged through its own compteur key, which costs one UPDATE
                        // and one connection per matching row.
                        TELREVEXMediasDatabase2SetFlagSQL(1, mdb[i].compteur);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mode 0 deletes the row whose compteur equals id. Mode 1 deletes every row whose recordId
        /// is still 0 and ignores both ids. Mode 2 deletes the links between media id and database
        /// mdbId. Mode 3 deletes every link of database mdbId. For example, mode 3 with mdbId 4
        /// removes all rows with dataBaseId 4, whatever their media.
        /// </summary>
        public void TELREVEXMediasDatabase2DeleteSQL(int id, int mode, int mdbId = 0)
        {
            SqlConnection myConnection = null;

            try
            {
                // The write connection string is used because this method changes data.
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";

                    switch (mode)
                    {
                        default:
                            myInsert = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.compteur=@id;";
                            break;
                        case 1:
                            myInsert = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.recordId=0;";
                            break;
                        case 2:
                            myInsert = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.mediaId=@id AND MediasDatabases2.dataBaseId=@mdbId;";
                            break;
                        case 3:
                            myInsert = "DELETE FROM MediasDatabases2 WHERE MediasDatabases2.dataBaseId=@mdbId;";
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myInsert);

                    myCommand.Connection = myConnection;
                    // @id is bound only for the statements that compare with it (modes 0 and 2),
                    // and @mdbId only for modes 2 and 3. Mode 1 needs no parameter at all.
                    if (mode == 0 || mode == 2) myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    if (mode == 2 || mode == 3) myCommand.Parameters.Add("@mdbId", System.Data.SqlDbType.Int).Value = mdbId;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is kept in error and logged with the method name as a prefix, which
                // tells it apart from the bare messages logged by the readers.
                error = ex.Message;
                AjouteDebugSQL("TELREVEXMediasDatabase2Delete error=" + ex.Message);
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
        /// Inserts a new link with recordId already set to 1, so it counts as marked and survives
        /// delete mode 1. No lookup for an existing link happens here;
        /// createTELREVEXMediasDatabases2SQL does that first. Errors are logged, not thrown.
        /// </summary>
        public void TELREVEXMediasDatabase2AddSQL(int mediaId, int databaseId)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myInsert = "INSERT INTO MediasDatabases2([mediaId],[dataBaseId],[recordId]) VALUES (@mediaId,@databaseId,@recordId);";
                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Parameters.Add("@mediaId", System.Data.SqlDbType.Int).Value = mediaId;
                    myCommand.Parameters.Add("@databaseId", System.Data.SqlDbType.Int).Value = databaseId;
                    myCommand.Parameters.Add("@recordId", System.Data.SqlDbType.Int).Value = 1;
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // This helper only logs a failure and leaves the shared error field unchanged.
                AjouteDebugSQL("TELREVEXMediasDatabase2AddSQL error=" + ex.Message);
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
        /// In mode 1 this sets recordId to 1 on the single row whose compteur equals id. Any other
        /// mode ignores id and resets recordId to 0 on every row of the table. That reset is the
        /// first step before re-marking the links to keep and sweeping the rest with delete mode 1.
        /// </summary>
        public void TELREVEXMediasDatabase2SetFlagSQL(int mode, int id)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";

                    if (mode == 1)
                    {
                        // recordId is assigned the string literal '1', which SQL Server converts
                        // implicitly to the column's numeric type.
                        myInsert = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='1' WHERE MediasDatabases2.compteur=@id;";
                    }
                    else
                    {
                        myInsert = "UPDATE MediasDatabases2 SET MediasDatabases2.[recordId]='0';";
                    }

                    SqlCommand myCommand = new SqlCommand(myInsert);

                    // @id is bound only in mode 1, because the reset statement has no placeholder.
                    if (mode == 1) myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TELREVEXMediasDatabase2SetFlagSQL error=" + ex.Message);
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
        /// Reads the stored CurrentValue of one named counter without changing it. Because
        /// GetNextSequenceValue hands out the stored value before incrementing it, this is the
        /// number the next such call will return. The method returns 0 when the name is absent, the
        /// value is NULL or the query fails, so a 0 result cannot be told apart from a stored 0.
        /// </summary>
        public int GetCurrentSequenceValue(string sequenceName)
        {
            SqlConnection myConnection = null;
            int result = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "SELECT CurrentValue FROM Sequences WHERE SequenceName = @SequenceName";
                    SqlCommand cmd = new SqlCommand(query, myConnection);
                    // AddWithValue infers the parameter's type from the .NET string, so the name
                    // is sent as nvarchar.
                    cmd.Parameters.AddWithValue("@SequenceName", sequenceName);

                    // ExecuteScalar gives null when no row matches and DBNull when the matched row
                    // holds NULL. Both cases leave result at 0.
                    object queryResult = cmd.ExecuteScalar();
                    if (queryResult != null && queryResult != DBNull.Value)
                    {
                        result = Convert.ToInt32(queryResult);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here go only to the console, not to the error field or the debug log.
                Console.WriteLine($"GetCurrentSequenceValue exception: {ex.Message}");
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

            return result;
        }

        /// <summary>
        /// Obtient la prochaine valeur de séquence et l'incrémente automatiquement
        /// </summary>
        public int GetNextSequenceValue(string sequenceName)
        {
            SqlConnection myConnection = null;
            // result stays 0 whenever the connection or the transaction fails, because the outer
            // catch swallows the exception that the inner catch rethrows.
            int result = 0;

            try
            {
                // The write connection is needed because the counter row is updated even though
                // the method returns a value.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Transaction pour garantir l'atomicité
                    using (SqlTransaction transaction = myConnection.BeginTransaction())
                    {
                        try
                        {
                            // Verrouiller la ligne et récupérer/incrémenter la valeur
                            string query = @"
                            DECLARE @NextValue INT;
                            
                            UPDATE Sequences 
                            SET @NextValue = CurrentValue, 
                                CurrentValue = CurrentValue + 1,
                                LastUpdated = GETUTCDATE()
                            WHERE SequenceName = @SequenceName;
                            
                            SELECT @NextValue;";

                            // The UPDATE copies the old CurrentValue into @NextValue and stores
                            // CurrentValue + 1 in the same statement, so the caller gets the value
                            // from before the increment. For example, with CurrentValue 1005 the
                            // call returns 1005 and leaves 1006. The exclusive row lock taken by
                            // the UPDATE lasts until Commit, so a second caller on the same name
                            // waits and then reads the incremented value.
                            SqlCommand cmd = new SqlCommand(query, myConnection, transaction);
                            cmd.Parameters.AddWithValue("@SequenceName", sequenceName);

                            object queryResult = cmd.ExecuteScalar();
                            // When no row has that name, the UPDATE changes nothing, @NextValue
                            // stays NULL and the SELECT yields DBNull, which leads to the create
                            // branch below.
                            if (queryResult != null && queryResult != DBNull.Value)
                            {
                                result = Convert.ToInt32(queryResult);
                            }
                            else
                            {
                                // Si la séquence n'existe pas, la créer avec valeur 1001
                                string createQuery = @"
                                INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                                VALUES (@SequenceName, 1001, 'Séquence créée automatiquement');
                                
                                SELECT 1000;";

                                // A new counter is stored as 1001 and this call returns 1000,
                                // which keeps the rule that the stored value is one past the last
                                // value handed out. The next call then returns 1001 and stores
                                // 1002.
                                cmd = new SqlCommand(createQuery, myConnection, transaction);
                                cmd.Parameters.AddWithValue("@SequenceName", sequenceName);
                                result = Convert.ToInt32(cmd.ExecuteScalar());
                            }

                            // Commit comes only after the value has been read or the row created,
                            // so the increment and the number returned to the caller take effect
                            // together.
                            transaction.Commit();
                        }
                        catch
                        {
                            // Rollback undoes any increment or insert made in this transaction.
                            // The rethrow then passes the error to the outer catch, which prints
                            // it, and the method returns 0.
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GetNextSequenceValue exception: {ex.Message}");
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

            return result;
        }

        /// <summary>
        /// Fonction optionnelle pour réinitialiser une séquence
        /// </summary>
        public bool SetSequenceValue(string sequenceName, int newValue)
        {
            SqlConnection myConnection = null;
            // The result is true only when the statement ran without an exception. It does not say
            // whether an existing row was updated or a new one inserted.
            bool result = false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    
                    // Updates the named row if it exists, otherwise creates it with newValue.
                    // Either way the next GetNextSequenceValue call returns newValue: setting 2000
                    // makes that call return 2000 and store 2001.
                    string query = @"
                    IF EXISTS (SELECT 1 FROM Sequences WHERE SequenceName = @SequenceName)
                    BEGIN
                        UPDATE Sequences 
                        SET CurrentValue = @NewValue,
                            LastUpdated = GETUTCDATE()
                        WHERE SequenceName = @SequenceName;
                    END
                    ELSE
                    BEGIN
                        INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                        VALUES (@SequenceName, @NewValue, 'Séquence créée manuellement');
                    END";

                    SqlCommand cmd = new SqlCommand(query, myConnection);
                    cmd.Parameters.AddWithValue("@SequenceName", sequenceName);
                    cmd.Parameters.AddWithValue("@NewValue", newValue);
                    
                    cmd.ExecuteNonQuery();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"SetSequenceValue exception: {ex.Message}");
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

            return result;
        }

        /// <summary>
        /// Collects the int at column ordinal 1 of every UniqueIDs row, in whatever order the
        /// server returns them. The list is empty if the read fails before the first row and
        /// partial if it fails later. createUniqueIDSQL uses the list to avoid handing out a value
        /// twice.
        /// </summary>
        public System.Collections.Generic.List<int> getUniqueIdsSQL()
        {
            System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";
                    // The empty assignment just above is replaced at once, so only this SELECT
                    // ever runs.
                    myInsert = "SELECT * FROM UniqueIDs;";

                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // GetInt32 throws on a NULL value. That exception ends the loop through
                        // the catch below, and the ids gathered so far are returned.
                        int id = reader.GetInt32(1);
                        ids.Add(id);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getUniqueIdsSQL exception:" + error);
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

            return ids;
        }

        /// <summary>
        /// Draws random six-digit values until one is absent from the stored ids, inserts it paired
        /// with userId and returns it. The stored ids are loaded once, before any draw.
        /// </summary>
        public int createUniqueIDSQL(int userId)
        {
            Random rand = new Random();
            // getUniqueIdsSQL always returns a list, empty on failure. In that case the first
            // drawn value is accepted without any comparison.
            System.Collections.Generic.List<int> ids = getUniqueIdsSQL();
            int Id = 0;

            try
            {
                if (ids == null || ids.Count == 0)
                {
                    // Generate a random number between 100000 (included) and 999999 (excluded)
                    Id = rand.Next(100000, 999999);
                }
                else
                {
                    // Each pass draws again until the value is not in ids. The range holds 899999
                    // values, so with n stored ids a single draw is rejected with probability
                    // n/899999; for example, with 9000 stored ids about one draw in a hundred is
                    // rejected.
                    while (true)
                    {
                        // Generate a random number between 100000 (included) and 999999 (excluded)
                        Id = rand.Next(100000, 999999);
                        if (!ids.Contains(Id))
                        {
                            break;
                        }
                    }
                }

                // The id is returned even if this insert fails, because createUniqueID1SQL logs
                // its errors instead of throwing them.
                createUniqueID1SQL(Id, userId);
            }
            catch (Exception ex)
            {
                // Only createUniqueID1SQL can throw between the draw and here, and it catches its
                // own errors, so this block sees mainly failures from the insert setup.
                error = ex.Message;
                AjouteDebugSQL("createUniqueIDSQL exception:" + error);
            }

            return Id;
        }

        /// <summary>
        /// Inserts one UniqueIDs row that pairs Id with userId, with no duplicate check of its own.
        /// Errors are logged but not stored in the error field.
        /// </summary>
        public void createUniqueID1SQL(int Id, int userId)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myInsert = "INSERT INTO UniqueIDs([uniqueId],[userId]) VALUES (@Id,@userId);";
                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = Id;
                    myCommand.Parameters.Add("@userId", System.Data.SqlDbType.Int).Value = userId;
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("createUniqueID1SQL error=" + ex.Message);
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
        /// Mode picks the filter: 1 by compteur = id, 2 by PCName = name, 3 by MAC = name, 4 by
        /// compteurEVW = id. Any other value returns every computer sorted by PCName. The list is
        /// empty when nothing matches or the read fails before the first row.
        /// </summary>
        public System.Collections.Generic.List<TELREVEXComputer> getTELREVEXComputersSQL(int id, String name, int mode)
        {
            System.Collections.Generic.List<TELREVEXComputer> computers = new System.Collections.Generic.List<TELREVEXComputer>();

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";

                    switch (mode)
                    {
                        case 1:
                            myInsert = "SELECT * FROM Computers WHERE Computers.compteur=@id;";
                            break;

                        case 2:
                            myInsert = "SELECT * FROM Computers WHERE Computers.PCName=@name;";
                            break;

                        case 3:
                            myInsert = "SELECT * FROM Computers WHERE Computers.MAC=@name;";
                            break;

                        case 4:
                            myInsert = "SELECT * FROM Computers WHERE Computers.compteurEVW=@id;";
                            break;

                        default:
                            myInsert = "SELECT * FROM Computers ORDER BY Computers.PCName;";
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;

                    // Modes 1 and 4 compare an int column and bind @id; modes 2 and 3 share the
                    // single @name placeholder.
                    if (mode == 1 || mode == 4)
                    {
                        myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }

                    if (mode == 2 || mode == 3)
                    {
                        // Size -1 declares nvarchar(max). A null name is sent as an empty string,
                        // so it matches only rows whose PCName or MAC is exactly ''.
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, -1).Value = name ?? "";
                    }

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        TELREVEXComputer localUser = new TELREVEXComputer();

                        // The twenty columns are read by ordinal 0 to 19 and must stay in this
                        // order in the table. Any NULL column leaves the matching field as the new
                        // object had it.
                        if (!reader.IsDBNull(0)) localUser.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) localUser.company_ID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) localUser.PCName = reader.GetString(2);
                        if (!reader.IsDBNull(3)) localUser.type = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) localUser.machineCode = reader.GetString(4);
                        if (!reader.IsDBNull(5)) localUser.MAC = reader.GetString(5);
                        if (!reader.IsDBNull(6)) localUser.Level = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) localUser.Param1 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) localUser.Param2 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) localUser.Param3 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) localUser.Param4 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) localUser.Param5 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) localUser.lastModified = reader.GetDateTime(12);
                        if (!reader.IsDBNull(13)) localUser.compteurEVW = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) localUser.dateCommande = reader.GetDateTime(14);
                        if (!reader.IsDBNull(15)) localUser.dateFinGarantie = reader.GetDateTime(15);
                        if (!reader.IsDBNull(16)) localUser.numeroSerie = reader.GetString(16);
                        if (!reader.IsDBNull(17)) localUser.numeroCommande = reader.GetString(17);
                        if (!reader.IsDBNull(18)) localUser.site = reader.GetString(18);
                        if (!reader.IsDBNull(19)) localUser.state = reader.GetInt32(19);

                        computers.Add(localUser);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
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

            return computers;
        }

        /// <summary>
        /// A compteur of 0 means the computer is not stored yet, so it is inserted under its own
        /// company_ID. On success the new identity is written back into user.compteur. Any other
        /// value updates the row with that key. user must not be null, since user.compteur is read
        /// before any catch.
        /// </summary>
        public void updateOrCreateTELREVEXComputersSQL(TELREVEXComputer user)
        {
            if (user.compteur != 0)
            {
                TELREVEXComputerUpdateSQL(user);
            }
            else
            {
                TELREVEXComputerdAddSQL(user, user.company_ID);
            }
        }

        /// <summary>
        /// Overwrites every editable column of the row whose compteur equals user.compteur.
        /// company_ID is not among them and keeps its stored value. Null strings are saved as empty
        /// strings, and lastModified is set to the current local time. If the key matches no row,
        /// nothing changes and no error is reported.
        /// </summary>
        public void TELREVEXComputerUpdateSQL(TELREVEXComputer user)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myInsert = "UPDATE Computers SET " +
                        "Computers.[PCName]=@name," +
                        "Computers.[type]=@type," +
                        "Computers.[machineCode]=@machineCode," +
                        "Computers.[MAC]=@MAC," +
                        "Computers.[Level]=@Level," +
                        "Computers.[state]=@state," +
                        "Computers.[lastModified]=@maDate," +
                        "Computers.[compteurEVW]=@compteurEVW," +
                        "Computers.[dateCommande]=@maDate1," +
                        "Computers.[dateFinGarantie]=@maDate2," +
                        "Computers.[numeroSerie]=@numeroSerie," +
                        "Computers.[numeroCommande]=@numeroCommande," +
                        "Computers.[site]=@site," +
                        "Computers.[Param1]=@Param1," +
                        "Computers.[Param2]=@Param2," +
                        "Computers.[Param3]=@Param3," +
                        "Computers.[Param4]=@Param4," +
                        "Computers.[Param5]=@Param5" +

                        " WHERE ((Computers.Compteur)=@compteur);";

                    SqlCommand myCommand = new SqlCommand(myInsert);

                    // The fixed sizes of 255 match the declared lengths used for the short text
                    // columns, while -1 (nvarchar(max)) is used for site and the Param fields.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.PCName ?? "";
                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = user.machineCode ?? "";
                    myCommand.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255).Value = user.MAC ?? "";
                    myCommand.Parameters.Add("@Level", System.Data.SqlDbType.Int).Value = user.Level;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
                    // DateTime.Now is local machine time, not UTC, unlike the GETUTCDATE stamps
                    // written to the Sequences table.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;

                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
                    // dateCommande and dateFinGarantie are sent as SQL datetime. A value outside
                    // that type's range makes the whole UPDATE fail, and only the logged error
                    // records it.
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.dateCommande;
                    myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = user.dateFinGarantie;
                    myCommand.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroSerie ?? "";
                    myCommand.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroCommande ?? "";
                    myCommand.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, -1).Value = user.site ?? "";

                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The message is stored in error and logged with a method prefix. The row keeps
                // its previous values.
                error = ex.Message;
                AjouteDebugSQL("TELREVEXComputerUpdateSQL: error:" + error);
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
        /// Removes the Computers row whose compteur equals id. A failure only sets the error field;
        /// nothing is logged.
        /// </summary>
        public void TELREVEXComputerDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "DELETE FROM Computers WHERE (((Computers.compteur)=@id));";

                    SqlCommand myCommand = new SqlCommand(myInsert);

                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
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
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts the computer's fields under the company_ID argument rather than user.company_ID.
        /// It then reads the new identity and copies it into user.compteur, so the caller's object
        /// ends up holding its stored key.
        /// </summary>
        public void TELREVEXComputerdAddSQL(TELREVEXComputer user, int company_ID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The column list and the VALUES list must stay in the same order, since each
                    // placeholder is paired with the column at its position.
                    String myInsert = "INSERT INTO Computers([company_ID],[PCName],[type],[machineCode],[MAC],[Level],[state],[lastModified],[compteurEVW],[dateCommande],[dateFinGarantie],[numeroSerie],[numeroCommande],[site],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@name,@type,@machineCode,@MAC,@Level,@state,@maDate,@compteurEVW,@maDate1,@maDate2,@numeroSerie,@numeroCommande,@site,@Param1,@Param2,@Param3,@Param4,@Param5);";

                    SqlCommand myCommand = new SqlCommand(myInsert);

                    myCommand.Parameters.Add("@company_ID", System.Data.SqlDbType.Int).Value = company_ID;

                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.PCName ?? "";

                    myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                    myCommand.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255).Value = user.machineCode ?? "";
                    myCommand.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255).Value = user.MAC ?? "";
                    myCommand.Parameters.Add("@Level", System.Data.SqlDbType.Int).Value = user.Level;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
                    // lastModified gets the local time of the insert, the same convention as in
                    // the update method.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = user.dateCommande;
                    myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = user.dateFinGarantie;
                    myCommand.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroSerie ?? "";
                    myCommand.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255).Value = user.numeroCommande ?? "";
                    myCommand.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, -1).Value = user.site ?? "";

                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // Select @@Identity runs on the same open connection right after the insert,
                    // which is what lets it return the key just generated in this session. Running
                    // it on another connection would not return that key.
                    myInsert = "Select @@Identity";
                    myCommand.CommandText = myInsert;
                    // If the insert throws, this line is skipped and user.compteur keeps its old
                    // value, normally 0.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures are only stored in error and not logged, so a caller can detect them
                // through compteur still being 0 or through error.
                error = ex.Message;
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
        /// Mode picks the filter: 0 by compteur, 1 by roomId, 2 by the string eventId, 3 by
        /// bookingId. The list is named computers but holds room events. It is empty when nothing
        /// matches or the read fails before the first row.
        /// </summary>
        public System.Collections.Generic.List<TELREVEXRoomEventBDD> getTELREVEXRoomEventsSQL(int id, String eventId, int mode)
        {
            System.Collections.Generic.List<TELREVEXRoomEventBDD> computers = new System.Collections.Generic.List<TELREVEXRoomEventBDD>();

            SqlConnection myConnection = null;

            try
            {
                Boolean changeParam = false;
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "";

                    switch (mode)
                    {
                        case 0:
                            myInsert = "SELECT * FROM RoomEvents WHERE RoomEvents.compteur=@id;";
                            break;

                        case 1:
                            myInsert = "SELECT * FROM RoomEvents WHERE RoomEvents.roomId=@id;";
                            break;

                        case 2:
                            myInsert = "SELECT * FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                            changeParam = true;
                            break;
                        case 3:
                            myInsert = "SELECT * FROM RoomEvents WHERE RoomEvents.bookingId=@id;";
                            changeParam = true;
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;

                    // @id is bound for the modes whose query compares an int column with it.
                    if (mode == 0 || mode == 1 || mode == 3)
                    {
                        myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }

                    if (changeParam)
                    {
                        // A null eventId is sent as an empty string, so it matches only rows whose
                        // eventId is exactly ''.
                        myCommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, -1).Value = eventId ?? "";
                    }

                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        TELREVEXRoomEventBDD localUser = new TELREVEXRoomEventBDD();

                        // The twenty-one columns are read by ordinal 0 to 20 and must keep this
                        // order in the RoomEvents table. A NULL column leaves the matching field
                        // unset.
                        if (!reader.IsDBNull(0)) localUser.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) localUser.roomId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) localUser.eventId = reader.GetString(2);
                        if (!reader.IsDBNull(3)) localUser.status = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) localUser.author = reader.GetString(4);
                        if (!reader.IsDBNull(5)) localUser.authorId = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) localUser.StartDate = reader.GetDateTime(6);
                        if (!reader.IsDBNull(7)) localUser.EndDate = reader.GetDateTime(7);
                        if (!reader.IsDBNull(8)) localUser.CreatedDate = reader.GetDateTime(8);
                        if (!reader.IsDBNull(9)) localUser.lastModifiedDate = reader.GetDateTime(9);
                        if (!reader.IsDBNull(10)) localUser.lastModifiedBy = reader.GetString(10);
                        if (!reader.IsDBNull(11)) localUser.lastModifiedId = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) localUser.Param1 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) localUser.Param2 = reader.GetString(13);
                        if (!reader.IsDBNull(14)) localUser.Param3 = reader.GetString(14);
                        if (!reader.IsDBNull(15)) localUser.Param4 = reader.GetString(15);
                        if (!reader.IsDBNull(16)) localUser.Param5 = reader.GetString(16);
                        if (!reader.IsDBNull(17)) localUser.bookingId = reader.GetInt32(17);
                        if (!reader.IsDBNull(18)) localUser.siteId = reader.GetInt32(18);
                        if (!reader.IsDBNull(19)) localUser.siteName = reader.GetString(19);
                        if (!reader.IsDBNull(20)) localUser.roomName = reader.GetString(20);

                        computers.Add(localUser);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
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

            return computers;
        }

        /// <summary>
        /// Updates the event when compteur is already set. Otherwise it first looks the event up by
        /// eventId: if a row is found, that row's key is copied into user and the row is updated;
        /// if not, a new row is added. Either update path passes the whole object to
        /// TVTRoomEventUpdateSQL.
        /// </summary>
        public void updateOrCreateTELREVEXRoomEventsSQL(TELREVEXRoomEventBDD user)
        {
            // user must not be null, because title and compteur are read here before any check. A
            // null title simply appears as nothing in the log text.
            AjouteDebugSQL("updateOrCreateTELREVEXRoomEventsSQL " + user.title + " compteur=" + user.compteur.ToString());
            if (user.compteur != 0)
            {
                TVTRoomEventUpdateSQL(user);
            }
            else
            {
                //First test if an event with the same eventId exists as we could get multiple calls
                System.Collections.Generic.List<TELREVEXRoomEventBDD> listQueryResult = getTELREVEXRoomEventsSQL(0, user.eventId, 2);
                if (listQueryResult != null && listQueryResult.Count > 0)
                {
                    AjouteDebugSQL("updateOrCreateTELREVEXRoomEventsSQL found");
                    // Only the first match is used. If several rows share the eventId, the others
                    // are left untouched, and the order depends on what the server returns.
                    user.compteur = listQueryResult[0].compteur;
                    TVTRoomEventUpdateSQL(user);
                }
                else
                {
                    AjouteDebugSQL("updateOrCreateTELREVEXRoomEventsSQL not found");
                    TVTRoomEventAddSQL(user);
                }
            }
        }
    }
}
