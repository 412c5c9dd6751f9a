/*
 * Manages SQL Server objects and rows for this database class. It installs, and keeps at a set
 * version, a stored procedure that turns a backslash path of schedule-level names into a level id.
 * It also keeps a per-guid session cache with expiry in UserSessionCache, and stores, reads and
 * revokes refresh tokens. A set of schema helpers adds tables, columns, indexes, foreign keys and
 * defaults only when they are missing. The data methods each open and close their own connection
 * from myConnectionStringRead, while the schema helpers use a connection the caller has already
 * opened. Most failures are logged through AjouteDebugSQL and turned into false, null, -1 or
 * nothing, and several methods also keep the message in the shared error field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
	{
        private void CreateGetScheduleLevelIdFromPathProcedure(SqlConnection connection)
        {
            try
            {
                // The procedure walks ScheduleLevels as a tree: a row's level column holds its
                // parent's compteur, and level 0 marks the company's root. It strips surrounding
                // quotes, collapses doubled backslashes and splits on backslash, dropping empty
                // segments. Each segment is then matched case-insensitively among the current
                // node's children, with the smallest compteur winning, and only rows whose
                // masterLevel equals @userHeadLevel when that is non-zero. Example: 'North\\Shop1'
                // becomes North\Shop1; from root 5, a child named north with compteur 12, then
                // Shop1 under 12 with compteur 40, yields 40.
                string sql = @"
-- Version: 1.0.1
CREATE PROCEDURE GetScheduleLevelIdFromPath
    @fullPath NVARCHAR(MAX),
    @companyId INT,
    @userHeadLevel INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Nettoyer le chemin d'entrée
    DECLARE @CleanPath NVARCHAR(MAX) = @fullPath;
    
    -- Supprimer les guillemets simples au début et à la fin si présents
    IF LEFT(@CleanPath, 1) = '''' AND RIGHT(@CleanPath, 1) = ''''
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 2, LEN(@CleanPath) - 2);
    END
    
    -- Remplacer les doubles backslashes par des simples
    SET @CleanPath = REPLACE(@CleanPath, '\\', '\');
    
    -- Traiter le chemin vide
    IF LEN(@CleanPath) = 0
    BEGIN
        -- Retourner le niveau maître (level=0) pour le companyId spécifié
        SELECT TOP 1 compteur
        FROM ScheduleLevels
        WHERE company_ID = @companyId AND level = 0
        ORDER BY compteur ASC;
        RETURN;
    END
    
    -- Diviser le chemin en parties
    DECLARE @PathParts TABLE (Id INT IDENTITY(1, 1), Name NVARCHAR(255));
    DECLARE @Delimiter CHAR(1) = '\';
    DECLARE @Start INT = 1;
    DECLARE @End INT;
    DECLARE @TotalParts INT;
    
    -- Diviser le chemin en parties
    WHILE @Start <= LEN(@CleanPath)
    BEGIN
        SET @End = CHARINDEX(@Delimiter, @CleanPath, @Start);
        IF @End = 0 SET @End = LEN(@CleanPath) + 1;
        
        INSERT INTO @PathParts (Name)
        VALUES (SUBSTRING(@CleanPath, @Start, @End - @Start));
        
        SET @Start = @End + 1;
    END
    
    -- Supprimer les entrées vides
    DELETE FROM @PathParts WHERE Name = '';
    
    -- Compter le nombre de parties dans le chemin
    SELECT @TotalParts = COUNT(*) FROM @PathParts;
    
    -- Si le chemin est vide après nettoyage, retourner le niveau maître
    IF @TotalParts = 0
    BEGIN
        SELECT TOP 1 compteur
        FROM ScheduleLevels
        WHERE company_ID = @companyId AND level = 0
        ORDER BY compteur ASC;
        RETURN;
    END
    
    -- Trouver le niveau racine (master level) pour la compagnie spécifiée
    DECLARE @MasterId INT;
    SELECT TOP 1 @MasterId = compteur 
    FROM ScheduleLevels 
    WHERE company_ID = @companyId
      AND level = 0
    ORDER BY compteur ASC;
    
    IF @MasterId IS NULL
    BEGIN
        RAISERROR('Niveau racine introuvable pour la compagnie %d', 16, 1, @companyId);
        RETURN;
    END
    
    -- Commencer la navigation à partir du niveau racine
    DECLARE @CurrentId INT = @MasterId;
    DECLARE @NextName NVARCHAR(255);
    DECLARE @PartIndex INT = 1;
    
    -- Parcourir chaque segment du chemin
    WHILE @PartIndex <= @TotalParts
    BEGIN
        SELECT @NextName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS rn FROM @PathParts) p WHERE rn = @PartIndex;
        
        -- Vérifier si le nom n'est pas vide
        IF LEN(ISNULL(@NextName, '')) > 0
        BEGIN
            -- Chercher le niveau avec le plus petit compteur dont le level correspond au compteur actuel
            DECLARE @NextId INT = NULL;
            
            -- Si un userHeadLevel est spécifié, ajouter la contrainte de masterLevel
            IF @userHeadLevel IS NOT NULL AND @userHeadLevel <> 0
            BEGIN
                SELECT TOP 1 @NextId = compteur
                FROM ScheduleLevels
                WHERE LOWER(name) = LOWER(@NextName)
                  AND level = @CurrentId
                  AND company_ID = @companyId
                  AND masterLevel = @userHeadLevel
                ORDER BY compteur ASC;
            END
            ELSE
            BEGIN
                SELECT TOP 1 @NextId = compteur
                FROM ScheduleLevels
                WHERE LOWER(name) = LOWER(@NextName)
                  AND level = @CurrentId
                  AND company_ID = @companyId
                ORDER BY compteur ASC;
            END
            
            IF @NextId IS NULL
            BEGIN
                -- Aucune correspondance trouvée, afficher les options disponibles
                DECLARE @AvailableOptions NVARCHAR(4000) = '';
                SELECT TOP 10 @AvailableOptions = @AvailableOptions + name + ', '
                FROM ScheduleLevels
                WHERE level = @CurrentId
                  AND company_ID = @companyId;
                
                RAISERROR('Segment ''%s'' introuvable sous parent ID=%d. Options disponibles: %s', 
                          16, 1, @NextName, @CurrentId, @AvailableOptions);
                RETURN;
            END
            
            -- Passer au niveau suivant
            SET @CurrentId = @NextId;
        END
        
        SET @PartIndex = @PartIndex + 1;
    END
    
    -- Retourner l'ID final
    SELECT @CurrentId AS ScheduleLevelId;
END";

                // The batch starts with a -- line, which T-SQL accepts ahead of CREATE PROCEDURE
                // because comments are not statements. Its 1.0.1 matches expectedVersion in
                // EnsureGetScheduleLevelIdFromPathProcedureExists.
                SqlCommand cmd = new SqlCommand(sql, connection);

                // Running the batch only stores the procedure definition. If the name is already
                // taken the server rejects it, and that error, like any other, is logged by the
                // catch below and not rethrown.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception Exp)
            {
                string msg = "CreateGetScheduleLevelIdFromPathProcedure error=" + Exp.Message;
                AjouteDebugSQL(msg);
            }
        }

        /// <summary>
        /// Opens its own connection and creates the procedure when DoesProcedureExist reports it
        /// missing. It replaces the procedure when GetProcedureVersion returns anything other than
        /// expectedVersion. Every failure is logged and swallowed, and the finally block closes and
        /// disposes the connection on both paths.
        /// </summary>
        public void EnsureGetScheduleLevelIdFromPathProcedureExists()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();

                // Any difference from this string, including an empty one, leads to a drop and
                // recreate; keep it equal to the Version line at the top of the procedure text
                // when changing either.
                const string expectedVersion = "1.0.1";
                const string procedureName = "GetScheduleLevelIdFromPath";
                bool procedureExists = DoesProcedureExist(myConnection, procedureName);
                string existingVersion = string.Empty;

                if (procedureExists)
                {
                    existingVersion = GetProcedureVersion(myConnection, procedureName);
                    if (existingVersion != expectedVersion)
                    {
                        // Drop existing procedure to update it with new version
                        DropProcedure(myConnection, procedureName);
                        // Clearing the flag sends a successful drop into the create branch below
                        // on the same connection.
                        procedureExists = false;
                    }
                }

                if (!procedureExists)
                {
                    CreateGetScheduleLevelIdFromPathProcedure(myConnection);
                    AjouteDebugSQL("Procédure stockée GetScheduleLevelIdFromPath créée avec succès.");
                }
            }
            catch (Exception Exp)
            {
                string msg = "EnsureGetScheduleLevelIdFromPathProcedureExists error=" + Exp.Message;
                AjouteDebugSQL(msg);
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

        // Stocke les données dans la base SQL
        // guid : Identifiant unique de la session
        // userEmail : Email de l'utilisateur
        // userId : ID de l'utilisateur
        // serializedData : Données sérialisées de la session
        // _cacheExpiration : Durée avant expiration
        public bool ViewbagStoreInDatabaseSQL(string guid, string userEmail, int userId, string serializedData, TimeSpan _cacheExpiration)
        {
            // A null guid, email or data is stored as an empty string, so every null guid shares
            // the one row keyed by the empty string. ExpiresAt is DateTime.UtcNow plus
            // _cacheExpiration: with a 20 minute span, a call at 10:00 UTC stores 10:20 UTC.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();

                // Vérifier si l'enregistrement existe déjà
                SqlCommand checkCmd = new SqlCommand(
                    "SELECT COUNT(*) FROM UserSessionCache WHERE GuidId = @GuidId", myConnection);
                checkCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";

                // The COUNT only decides between UPDATE and INSERT; any value above zero means the
                // guid already has a row.
                int count = (int)checkCmd.ExecuteScalar();
                checkCmd.Dispose();

                // An existing row keeps its first UserEmail and UserId. Only the data, LastAccess
                // and ExpiresAt are rewritten, so each store pushes the expiry forward.
                if (count > 0)
                {
                    // UPDATE existant
                    SqlCommand updateCmd = new SqlCommand(
                        @"UPDATE UserSessionCache 
                          SET UserData = @UserData, 
                              LastAccess = @LastAccess,
                              ExpiresAt = @ExpiresAt
                          WHERE GuidId = @GuidId", myConnection);

                    updateCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";
                    // Size -1 maps to NVARCHAR(MAX), so the serialized data is not cut to a fixed
                    // length here.
                    updateCmd.Parameters.Add("@UserData", SqlDbType.NVarChar, -1).Value = serializedData ?? "";
                    updateCmd.Parameters.Add("@LastAccess", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    updateCmd.Parameters.Add("@ExpiresAt", SqlDbType.DateTime).Value = DateTime.UtcNow.Add(_cacheExpiration);

                    updateCmd.ExecuteNonQuery();
                    updateCmd.Dispose();
                }
                else
                {
                    // INSERT nouveau
                    SqlCommand insertCmd = new SqlCommand(
                        @"INSERT INTO UserSessionCache 
                          (GuidId, UserEmail, UserId, UserData, LastAccess, ExpiresAt)
                          VALUES (@GuidId, @UserEmail, @UserId, @UserData, @LastAccess, @ExpiresAt)", myConnection);

                    insertCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";
                    insertCmd.Parameters.Add("@UserEmail", SqlDbType.NVarChar, 255).Value = userEmail ?? "";
                    insertCmd.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                    insertCmd.Parameters.Add("@UserData", SqlDbType.NVarChar, -1).Value = serializedData ?? "";
                    insertCmd.Parameters.Add("@LastAccess", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    insertCmd.Parameters.Add("@ExpiresAt", SqlDbType.DateTime).Value = DateTime.UtcNow.Add(_cacheExpiration);

                    insertCmd.ExecuteNonQuery();
                    insertCmd.Dispose();
                }

                // true only means both commands completed; any exception goes to the catch, which
                // stores the message in error and returns false.
                return true;
            }
            catch (Exception Exp)
            {
                error = "StoreInDatabase error: " + Exp.Message;
                AjouteDebugSQL(error);
                return false;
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

        // Récupère les données depuis la base SQL
        // guid : Identifiant unique de la session
        public string ViewbagGetFromDatabaseSQL(string guid)
        {
            // Returns the stored string only while ExpiresAt is later than the current UTC time.
            // It returns null both when no live row exists and when a query fails.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();

                // Récupérer les données non expirées
                SqlCommand selectCmd = new SqlCommand(
                    @"SELECT UserData FROM UserSessionCache 
                      WHERE GuidId = @GuidId AND ExpiresAt > @Now", myConnection);

                selectCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";
                selectCmd.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                object result = selectCmd.ExecuteScalar();
                selectCmd.Dispose();

                // ExecuteScalar gives null when no row matches and DBNull when UserData is NULL;
                // both count as a miss.
                if (result == null || result == DBNull.Value)
                {
                    AjouteDebugSQL("ViewbagGetFromDatabaseSQL nothing for " + guid);
                    return null;
                }

                // Mettre à jour LastAccess
                SqlCommand updateCmd = new SqlCommand(
                    @"UPDATE UserSessionCache SET LastAccess = @Now WHERE GuidId = @GuidId", myConnection);

                // Only LastAccess is refreshed. ExpiresAt stays as stored, so reading does not
                // extend the session's life.
                updateCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";
                updateCmd.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                updateCmd.ExecuteNonQuery();
                updateCmd.Dispose();

                return result.ToString();
            }
            catch (Exception Exp)
            {
                error = "GetFromDatabase error: " + Exp.Message + " for GuidId " + guid;
                AjouteDebugSQL(error);
                return null;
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

        // Supprime une session spécifique
        // guid : Identifiant unique de la session
        public bool ViewbagDeleteFromDatabaseSQL(string guid)
        {
            // Returns true only when at least one row was removed; an unknown guid and a failed
            // command both give false.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();

                SqlCommand deleteCmd = new SqlCommand(
                    "DELETE FROM UserSessionCache WHERE GuidId = @GuidId", myConnection);

                deleteCmd.Parameters.Add("@GuidId", SqlDbType.NVarChar, 50).Value = guid ?? "";

                int rowsAffected = deleteCmd.ExecuteNonQuery();
                deleteCmd.Dispose();

                return rowsAffected > 0;
            }
            catch (Exception Exp)
            {
                error = "DeleteFromDatabase error: " + Exp.Message;
                AjouteDebugSQL(error);
                return false;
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

        // Supprime toutes les entrées expirées
        public int ViewbagCleanupExpiredEntriesSQL()
        {
            // Removes rows whose ExpiresAt is strictly before now and returns how many went, or -1
            // on failure. A row expiring exactly at this instant is left here, yet
            // ViewbagGetFromDatabaseSQL already treats it as expired because it needs ExpiresAt
            // later than now.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                myConnection.Open();

                SqlCommand deleteCmd = new SqlCommand(
                    "DELETE FROM UserSessionCache WHERE ExpiresAt < @Now", myConnection);

                deleteCmd.Parameters.Add("@Now", SqlDbType.DateTime).Value = DateTime.UtcNow;

                int rowsDeleted = deleteCmd.ExecuteNonQuery();
                deleteCmd.Dispose();

                AjouteDebugSQL($"CleanupExpiredEntries Nombre de sessions supprimées : {rowsDeleted}");
                return rowsDeleted;
            }
            catch (Exception Exp)
            {
                error = "CleanupExpiredEntries error: " + Exp.Message;
                AjouteDebugSQL(error);
                return -1;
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
        /// Inserts one RefreshTokens row from the token's fields and returns false only if opening
        /// or the insert throws. AddWithValue infers the SQL types from the .NET types of the
        /// values, and the token's Id is not written.
        /// </summary>
        public bool StoreRefreshToken(RefreshToken token)
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    myConnection.Open();

                    var cmd = new SqlCommand(@"
                    INSERT INTO RefreshTokens
                   (token, user_id, username, issued_at, expires_at, is_revoked, is_trustedDevice, device_info, ip_address, jwt_id,logasEmail)
                    VALUES
                    (@token, @userId, @username, @issuedAt, @expiresAt, @isRevoked, @isTrustedDevice, @deviceInfo, @ipAddress, @jwtId,@logasEmail)",myConnection);

                    cmd.Parameters.AddWithValue("@token", token.Token);
                    cmd.Parameters.AddWithValue("@userId", token.UserId);
                    cmd.Parameters.AddWithValue("@username", token.Username);
                    cmd.Parameters.AddWithValue("@issuedAt", token.IssuedAt);
                    cmd.Parameters.AddWithValue("@expiresAt", token.ExpiresAt);
                    cmd.Parameters.AddWithValue("@isRevoked", token.IsRevoked);
                    cmd.Parameters.AddWithValue("@isTrustedDevice", token.IsTrustedDevice);
                    // Only DeviceInfo, IpAddress and LogasEmail are turned into DBNull. Token, Username
                    // and JwtId must be non-null: SqlClient treats a null parameter value as
                    // not supplied, the insert fails and false is returned.
                    cmd.Parameters.AddWithValue("@deviceInfo", (object)token.DeviceInfo ?? System.DBNull.Value);
                    cmd.Parameters.AddWithValue("@ipAddress", (object)token.IpAddress ?? System.DBNull.Value);
                    cmd.Parameters.AddWithValue("@jwtId", token.JwtId);
                    cmd.Parameters.AddWithValue("@logasEmail", (object)token.LogasEmail ?? System.DBNull.Value);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("StoreRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }

            // Reached only when the insert did not throw, since the catch returns false first.
            return true;
        }

        /// <summary>
        /// Looks up a token by exact value and maps the first row into a new RefreshToken, or
        /// returns null when nothing matches or anything throws. device_info, ip_address and
        /// logasEmail map NULL to null. NULL in token, username or jwt_id comes back as an empty
        /// string. A NULL in id, user_id, the dates or the two flags makes Convert throw, so the
        /// method returns null.
        /// </summary>
        public RefreshToken GetRefreshToken(string tokenValue)
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = new SqlCommand("SELECT * FROM RefreshTokens WHERE token = @token", myConnection);
                    cmd.Parameters.AddWithValue("@token", tokenValue);

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read; any further rows with the same token value
                        // are ignored.
                        if (reader.Read())
                        {
                            return new RefreshToken
                            {
                                Id = Convert.ToInt32(reader["id"]),
                                Token = reader["token"].ToString(),
                                UserId = Convert.ToInt32(reader["user_id"]),
                                Username = reader["username"].ToString(),
                                IssuedAt = Convert.ToDateTime(reader["issued_at"]),
                                ExpiresAt = Convert.ToDateTime(reader["expires_at"]),
                                IsRevoked = Convert.ToBoolean(reader["is_revoked"]),
                                DeviceInfo = reader["device_info"] != DBNull.Value ? reader["device_info"].ToString() : null,
                                IpAddress = reader["ip_address"] != DBNull.Value ? reader["ip_address"].ToString() : null,
                                JwtId = reader["jwt_id"].ToString(),
                                LogasEmail = reader["logasEmail"] != DBNull.Value ? reader["logasEmail"].ToString() : null,
                                IsTrustedDevice = Convert.ToBoolean(reader["is_trustedDevice"])
                            };
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("GetRefreshToken error: " + ex.Message);
                    return null;
                }
                finally
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Marks the matching token revoked and returns true when at least one row matched,
        /// including a token that was already revoked. An unknown token or an error gives false.
        /// </summary>
        public bool RevokeRefreshToken(string tokenValue, string reason = "Révocation explicite")
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = new SqlCommand("UPDATE RefreshTokens SET is_revoked = 1 WHERE token = @token", myConnection);
                    cmd.Parameters.AddWithValue("@token", tokenValue);

                    int rows = cmd.ExecuteNonQuery();
                    return rows > 0;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("RevokeRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Revokes every token of the user in one UPDATE. The affected count is not checked, so a
        /// user with no tokens still gets true, and only an exception gives false.
        /// </summary>
        public bool RevokeAllUserRefreshTokens(int userId)
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = new SqlCommand("UPDATE RefreshTokens SET is_revoked = 1 WHERE user_id = @userId", myConnection);
                    cmd.Parameters.AddWithValue("@userId", userId);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("RevokeAllUserRefreshTokens error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes tokens whose expires_at is before DateTime.UtcNow, whether revoked or not, and
        /// logs the count. Nothing is returned, so callers see neither the count nor an error.
        /// </summary>
        public void CleanupExpiredTokens()
        {
            using (SqlConnection myConnection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    myConnection.Open();
                    SqlCommand cmd = new SqlCommand("DELETE FROM RefreshTokens WHERE expires_at < @now", myConnection);
                    cmd.Parameters.AddWithValue("@now", DateTime.UtcNow);

                    int rows = cmd.ExecuteNonQuery();
                    AjouteDebugSQL($"CleanupExpiredTokens Nombre de token supprimés : {rows}");
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("CleanupExpiredTokens error: " + ex.Message);
                }
                finally
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                }
            }
        }

        /// <summary>
        /// Asks the connection's Tables schema collection, where restriction slot 2 is the table
        /// name. Slots 0 and 1, the catalog and the schema, stay null, so a table of that name in
        /// any schema counts. The connection must already be open, and errors are not caught here.
        /// </summary>
        public bool DoesTableExistSQL(ref SqlConnection myConnection, string tblName)
        {
            bool retval = false;

            var restrictions = new string[3];
            restrictions[2] = tblName;

            DataTable schemaTable = myConnection.GetSchema("Tables", restrictions);

            if (schemaTable.Rows.Count == 0)
            {
                retval = false;
            }
            else
            {
                retval = true;
            }

            schemaTable.Dispose();
            return (retval);
        }

        /// <summary>
        /// Finds a column by running SELECT TOP 1 * on the table and checking the returned columns;
        /// Fill loads the column set even when the table has no rows. Errors such as a missing
        /// table are not caught here; when called from createFieldSQL they land in its handler.
        /// </summary>
        public bool DoesFieldExistSQL(ref SqlConnection myConnection, string tblName, string fldName)
        {
            bool retval = false;

            DataTable schemaTable = new DataTable();
            string sql = "Select TOP 1 * from " + tblName; // Limit to 1 row for efficiency
            SqlDataAdapter adapter = new SqlDataAdapter(sql, myConnection);
            adapter.Fill(schemaTable);
            // IndexOf gives -1 when the column is absent, which is the only case mapped to false.
            int fldCount = schemaTable.Columns.IndexOf(fldName);

            if (fldCount == -1)
            {
                retval = false;
            }
            else
            {
                retval = true;
            }
            schemaTable.Dispose();
            return (retval);
        }

        /// <summary>
        /// Creates the table, only when DoesTableExistSQL finds none, with a single column: the
        /// named integer identity primary key, starting at 1 and stepping by 1. Other columns come
        /// later through createFieldSQL. Example: Orders and id give CREATE TABLE Orders ([id]
        /// INTEGER IDENTITY(1,1) PRIMARY KEY);. Exceptions reach the caller.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            if (!DoesTableExistSQL(ref myConnection, tableName))
            {
                string sql = "CREATE TABLE " + tableName + " ([" + indexName + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                SqlCommand myCmd = new SqlCommand(sql);
                myCmd.Connection = myConnection;
                myCmd.ExecuteNonQuery();
                myCmd.Dispose();
            }
        }

        /// <summary>
        /// Adds a column only when DoesFieldExistSQL does not see it. fieldType is placed as raw
        /// SQL after the bracketed name, so it can carry modifiers: NVARCHAR(100) NULL gives ALTER
        /// TABLE Orders ADD [note] NVARCHAR(100) NULL;. Errors are kept in error and logged, not
        /// thrown.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (!DoesFieldExistSQL(ref myConnection, tableName, fieldName))
                {
                    string sql = "ALTER TABLE " + tableName + " ADD [" + fieldName + "] " + fieldType + ";";
                    SqlCommand myCmd = new SqlCommand(sql);
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception Exp)
            {
                error = Exp.Message;
                AjouteDebugSQL(error);
            }
        }

        /// <summary>
        /// Counts sys.indexes rows whose table name and index name match, with the table matched by
        /// name only, in any schema. On error the message goes to error and false is returned, the
        /// same as for a missing index.
        /// </summary>
        public bool DoesIndexExistSQL(ref SqlConnection myConnection, string tableName, string indexName)
        {
            bool retval = false;
            try
            {
                // Vérifier si l'index existe déjà
                string checkSql = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

                SqlCommand checkCmd = new SqlCommand(checkSql, myConnection);
                checkCmd.Parameters.AddWithValue("@TableName", tableName);
                checkCmd.Parameters.AddWithValue("@IndexName", indexName);
                int rowCount = Convert.ToInt32(checkCmd.ExecuteScalar());

                retval = rowCount > 0;
                checkCmd.Dispose();
            }
            catch (Exception Exp)
            {
                error = ("DoesIndexExist error=" + Exp.Message);
                AjouteDebugSQL(error);
            }
            return retval;
        }

        /// <summary>
        /// Runs a plain CREATE INDEX, which SQL Server builds as non-unique and nonclustered, only
        /// when DoesIndexExistSQL finds no index of that name on the table. columnName is inserted
        /// as written, so a list like a, b gives a composite index.
        /// </summary>
        public void CreateIndexSQL(ref SqlConnection myConnection, string tableName, string indexName, string columnName)
        {
            try
            {
                if (!DoesIndexExistSQL(ref myConnection, tableName, indexName))
                {
                    string sql = $"CREATE INDEX {indexName} ON {tableName} ({columnName});";
                    SqlCommand myCmd = new SqlCommand(sql, myConnection);
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    AjouteDebugSQL($"Created index {indexName} on table {tableName}");
                }
            }
            catch (Exception Exp)
            {
                error = Exp.Message;
                AjouteDebugSQL($"Error creating index {indexName}: {error}");
            }
        }

        /// <summary>
        /// Builds the constraint name from its parts and adds the foreign key only when
        /// sys.foreign_keys has no constraint of that name. Example: Orders, UserId, Users and Id
        /// give FK_Orders_Users_UserId referencing Users(Id). Existing rows that break the
        /// reference make the ALTER fail, and that error is logged and kept in error.
        /// </summary>
        public void CreateForeignKeySQL(ref SqlConnection myConnection, string tableName, string columnName, string referencedTable, string referencedColumn)
        {
            try
            {
                // Nom de la contrainte
                string constraintName = $"FK_{tableName}_{referencedTable}_{columnName}";

                // Vérifier si la contrainte existe déjà
                string checkSql = @"
            SELECT COUNT(*)
            FROM sys.foreign_keys
            WHERE name = @ConstraintName";

                SqlCommand checkCmd = new SqlCommand(checkSql, myConnection);
                checkCmd.Parameters.AddWithValue("@ConstraintName", constraintName);
                int rowCount = Convert.ToInt32(checkCmd.ExecuteScalar());
                checkCmd.Dispose();

                if (rowCount == 0)
                {
                    string sql = $@"ALTER TABLE {tableName} 
                           ADD CONSTRAINT {constraintName} 
                           FOREIGN KEY ({columnName}) REFERENCES {referencedTable}({referencedColumn});";

                    SqlCommand myCmd = new SqlCommand(sql, myConnection);
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    AjouteDebugSQL($"Created foreign key {constraintName} on table {tableName}");
                }
            }
            catch (Exception Exp)
            {
                error = Exp.Message;
                AjouteDebugSQL($"Error creating foreign key on table {tableName}: {error}");
            }
        }

        /// <summary>
        /// Adds a default only when the column has no default constraint of any name; the new one
        /// is named DF_table_column. defaultValue is placed as a SQL expression, so text needs its
        /// own quotes, as in 0, GETDATE() or 'N/A'. For an unknown table OBJECT_ID gives NULL, the
        /// count is 0, and the ALTER fails into the logged catch.
        /// </summary>
        public void AddDefaultConstraintSQL(ref SqlConnection myConnection, string tableName, string columnName, string defaultValue)
        {
            try
            {
                // Nom de la contrainte standard MSSQL
                string constraintName = $"DF_{tableName}_{columnName}";

                // Vérifier si la contrainte existe déjà
                string checkSql = @"
            SELECT COUNT(*)
            FROM sys.default_constraints
            WHERE parent_object_id = OBJECT_ID(@TableName)
            AND COL_NAME(parent_object_id, parent_column_id) = @ColumnName";

                SqlCommand checkCmd = new SqlCommand(checkSql, myConnection);
                checkCmd.Parameters.AddWithValue("@TableName", tableName);
                checkCmd.Parameters.AddWithValue("@ColumnName", columnName);
                int rowCount = Convert.ToInt32(checkCmd.ExecuteScalar());
                checkCmd.Dispose();

                if (rowCount == 0)
                {
                    string sql = $"ALTER TABLE {tableName} ADD CONSTRAINT {constraintName} DEFAULT {defaultValue} FOR {columnName};";
                    SqlCommand myCmd = new SqlCommand(sql, myConnection);
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                    AjouteDebugSQL($"Added default constraint for {columnName} in table {tableName}");
                }
            }
            catch (Exception Exp)
            {
                error = Exp.Message;
                AjouteDebugSQL($"Error adding default constraint for {columnName}: {error}");
            }
        }

    }
}
