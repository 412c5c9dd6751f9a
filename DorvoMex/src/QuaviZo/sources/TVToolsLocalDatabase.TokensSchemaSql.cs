/*
 * Keeps SQL Server data for this partial class. It installs a versioned stored procedure that
 * resolves backslash-separated schedule level paths, and it caches serialized data per GUID with
 * an expiry in UserSessionCache. It stores, reads, revokes and purges rows in RefreshTokens, and
 * it adds tables, columns, indexes, foreign keys and defaults only when they are absent. The
 * cache, token and procedure methods open their own connection from myConnectionStringRead and
 * close it before returning. The schema helpers work on an open connection that the caller passes
 * in. Most failures are logged through AjouteDebugSQL and turned into false, null or -1 instead of
 * being thrown.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Data;
using System.Data.SqlClient;
using ADGroupMembershipManager.Models;
using System.Data.Common;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Installs GetScheduleLevelIdFromPath. The procedure starts at a company's root row in
        /// ScheduleLevels (level = 0, lowest compteur) and walks down one child per path segment,
        /// then selects the compteur it ends on. An empty path, or one holding only separators,
        /// selects the root's compteur instead. An unmatched segment raises a severity 16 error,
        /// which reaches the client as a SqlException.
        /// EnsureGetScheduleLevelIdFromPathProcedureExists calls this only after finding the
        /// procedure absent or dropping it, because CREATE PROCEDURE fails when the name already
        /// exists.
        /// </summary>
        private void CreateGetScheduleLevelIdFromPathProcedure(SqlConnection connection)
        {
            // Any exception is logged with its message and not rethrown, so the caller carries on
            // as if the call returned normally.
            try
            {
                // Cleaning and splitting, traced: the input 'Sales\\East' loses its outer single
                // quotes, then each doubled backslash becomes one, giving Sales\East. The WHILE
                // loop finds the next backslash with CHARINDEX, or uses LEN+1 at the end. It
                // inserts Sales (Start 1, End 6) and then East (Start 7, End 11). A leading or
                // repeated separator yields empty names, which are deleted before counting, so
                // \Sales also gives one part.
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

                // In the descent, a child of the current row is one whose level column equals the
                // current compteur. Names are compared through LOWER, ties go to the lowest
                // compteur, and a non-zero @userHeadLevel also requires masterLevel to match.
                // Parts are read by ROW_NUMBER rather than Id because deleting empty names leaves
                // gaps in Id. @NextId is reset to NULL on each pass: a SELECT that matches no row
                // leaves the variable unchanged, so an earlier match would otherwise hide a miss.
                // On a miss, up to ten sibling names go into the error text.
                using (SqlCommand cmd = new SqlCommand(sql, connection))
                {
                    // The whole text is sent as one batch, since CREATE PROCEDURE must be the
                    // first statement of its batch; the leading -- Version line is only a comment.
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                string msg = "CreateGetScheduleLevelIdFromPathProcedure error=" + ex.Message;
                AjouteDebugSQL(msg);
            }
        }

        // Méthode pour vérifier si la procédure stockée existe et la créer si nécessaire
        public void EnsureGetScheduleLevelIdFromPathProcedureExists()
        {
            // Opens a connection, checks for the procedure and its version, drops an outdated copy
            // and creates the procedure when it is absent. The connection is declared outside the
            // try so the finally block can close and dispose it even when opening fails.
            SqlConnection connection = null;
            
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                // The existence check, the version read, the drop and the create all share this
                // one open connection.
                bool procedureExists = DoesProcedureExist(connection, "GetScheduleLevelIdFromPath");
                string currentVersion = string.Empty;
                
                if (procedureExists)
                {
                    // The literal compared next matches the -- Version header inside the procedure
                    // text built by CreateGetScheduleLevelIdFromPathProcedure. Any other returned
                    // value, including an empty one, leads to a drop and a fresh create.
                    currentVersion = GetProcedureVersion(connection, "GetScheduleLevelIdFromPath");
                    
                    // Si la version est différente, supprimer l'ancienne procédure
                    if (currentVersion != "1.0.1")
                    {
                        DropProcedure(connection, "GetScheduleLevelIdFromPath");
                        // Marking the procedure absent sends control into the create branch below.
                        procedureExists = false;
                    }
                }
                
                // Créer la procédure si elle n'existe pas ou a été supprimée
                if (!procedureExists)
                {
                    // Runs only when the procedure was missing or was just dropped as outdated; a
                    // copy with the current version is left untouched.
                    CreateGetScheduleLevelIdFromPathProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetScheduleLevelIdFromPath créée avec succès.");
                }
            }
            catch (Exception ex)
            {
                // Failures in opening the connection or in the helper calls are logged rather than
                // thrown, so callers continue.
                string msg = "EnsureGetScheduleLevelIdFromPathProcedureExists error=" + ex.Message;
                AjouteDebugSQL(msg);
            }
            finally
            {
                // The connection is null when the SqlConnection constructor threw, for example on
                // a malformed connection string.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                        
                    connection.Dispose();
                }
            }
        }


        /// <summary>
        /// Upserts one UserSessionCache row keyed by guid: a COUNT decides between UPDATE and
        /// INSERT, with both timestamps in UTC. An update rewrites UserData, LastAccess and
        /// ExpiresAt but keeps the UserEmail and UserId stored at insert time. ExpiresAt is now
        /// plus _cacheExpiration; for example, a 20-minute span stored at 10:00 UTC expires at
        /// 10:20 UTC. Returns true when the statements ran, or false after writing the exception
        /// message to error and AjouteDebugSQL.
        /// </summary>
        public bool ViewbagStoreInDatabaseSQL(string guid, string userEmail, int userId, string serializedData, TimeSpan _cacheExpiration)
        {
            // Declared outside the try so the finally block can close and dispose it on every
            // path, including the return from inside the try.
            SqlConnection connection = null;
            try
            {
                  connection = new SqlConnection(myConnectionStringRead);
                  connection.Open();
                {
                    // Vérifier si l'entrée existe déjà
                    string checkSql = "SELECT COUNT(*) FROM UserSessionCache WHERE GuidId = @GuidId";

                    SqlCommand checkCommand = new SqlCommand(checkSql,connection);
                    // A null guid is sent as an empty string, so every null-guid call reads and
                    // writes the same row.
                    checkCommand.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                    // COUNT(*) comes back as an int, so the direct cast holds. More than one
                    // matching row still counts as existing, and the UPDATE then rewrites all of
                    // them.
                    int exists = (int)checkCommand.ExecuteScalar();
                    checkCommand.Dispose();

                    if (exists > 0)
                    {
                        // Mettre à jour
                        string updateSql = @"UPDATE UserSessionCache 
                                              SET UserData = @UserData, 
                                                  LastAccess = @LastAccess,
                                                  ExpiresAt = @ExpiresAt
                                              WHERE GuidId = @GuidId";

                        SqlCommand updateCommand = new SqlCommand(updateSql,connection);
                        updateCommand.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                        // Size -1 maps the parameter to NVARCHAR(MAX), so serialized data of any
                        // length is sent whole; null data is stored as an empty string.
                        updateCommand.Parameters.Add("@UserData",SqlDbType.NVarChar,-1).Value = serializedData ?? "";
                        updateCommand.Parameters.Add("@LastAccess",SqlDbType.DateTime).Value = DateTime.UtcNow;
                        updateCommand.Parameters.Add("@ExpiresAt",SqlDbType.DateTime).Value = DateTime.UtcNow.Add(_cacheExpiration);

                        updateCommand.ExecuteNonQuery();
                        updateCommand.Dispose();                        
                    }
                    else
                    {
                        // Insérer
                        string insertSql = @"INSERT INTO UserSessionCache 
                                              (GuidId, UserEmail, UserId, UserData, LastAccess, ExpiresAt)
                                              VALUES (@GuidId, @UserEmail, @UserId, @UserData, @LastAccess, @ExpiresAt)";

                        SqlCommand insertCommand = new SqlCommand(insertSql,connection);
                        insertCommand.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                        insertCommand.Parameters.Add("@UserEmail",SqlDbType.NVarChar,255).Value = userEmail ?? "";
                        insertCommand.Parameters.Add("@UserId",SqlDbType.Int).Value = userId;
                        insertCommand.Parameters.Add("@UserData",SqlDbType.NVarChar,-1).Value = serializedData ?? "";
                        insertCommand.Parameters.Add("@LastAccess",SqlDbType.DateTime).Value = DateTime.UtcNow;
                        insertCommand.Parameters.Add("@ExpiresAt",SqlDbType.DateTime).Value = DateTime.UtcNow.Add(_cacheExpiration);

                        insertCommand.ExecuteNonQuery();
                        insertCommand.Dispose();
                    }

                    // Reached only when every command above ran without throwing.
                    return true;
                }
            }
            catch (Exception ex)
            {
                error = $"StoreInDatabase error: {ex.Message}";
                AjouteDebugSQL(error);
                return false;
            }
            finally
            {
                // S'assurer que la connexion est bien fermée
                if (connection != null)
                {
                if (connection.State == ConnectionState.Open)
                    connection.Close();
                connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the UserData text for guid only while ExpiresAt is still later than the current
        /// UTC time, then sets LastAccess to now. ExpiresAt is not extended, so reading does not
        /// keep an entry alive. Null is returned for an unknown guid, an expired row, a NULL
        /// UserData and any exception alike. Expired rows stay in the table until
        /// ViewbagCleanupExpiredEntriesSQL removes them.
        /// </summary>
        public string ViewbagGetFromDatabaseSQL(string guid) 
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                {
                    // Récupérer les données BLOB
                    string sql = @"SELECT UserData FROM UserSessionCache 
                                      WHERE GuidId = @GuidId AND ExpiresAt > @Now";

                    SqlCommand command = new SqlCommand(sql,connection);
                    command.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                    command.Parameters.Add("@Now",SqlDbType.DateTime).Value = DateTime.UtcNow;

                    // ExecuteScalar gives null when no row matches and DBNull when the row's
                    // UserData is NULL; the next check turns both into a null return.
                    object result = command.ExecuteScalar();
                    command.Dispose();

                    if (result == null || result == DBNull.Value)
                    {
                        AjouteDebugSQL("ViewbagGetFromDatabaseSQL nothing for " + guid);
                        return null;
                    }

                    // Mettre à jour le timestamp de dernier accès
                    string updateSql = @"UPDATE UserSessionCache SET LastAccess = @Now WHERE GuidId = @GuidId";

                    // LastAccess is touched only after data was found, so a miss writes nothing.
                    SqlCommand updateCommand = new SqlCommand(updateSql,connection);
                    updateCommand.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                    updateCommand.Parameters.Add("@Now",SqlDbType.DateTime).Value = DateTime.UtcNow;

                    updateCommand.ExecuteNonQuery();
                    updateCommand.Dispose();

                    return result.ToString();                   
                }
            }
            catch (Exception ex)
            {
                error = $"GetFromDatabase error: {ex.Message} for GuidId {guid}";
                AjouteDebugSQL(error);
                return null;
            }
            finally
            {
                // S'assurer que la connexion est bien fermée
                if (connection != null)
                {
                if (connection.State == ConnectionState.Open)
                    connection.Close();
                connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes the cache row for guid. Returns true only when at least one row was deleted;
        /// false means either no such row or a logged exception.
        /// </summary>
        public bool ViewbagDeleteFromDatabaseSQL(string guid)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                {
                    string sql = "DELETE FROM UserSessionCache WHERE GuidId = @GuidId";
                    SqlCommand command = new SqlCommand(sql,connection);
                    command.Parameters.Add("@GuidId",SqlDbType.NVarChar,50).Value = guid ?? "";
                    int rowsAffected = command.ExecuteNonQuery();
                    command.Dispose();
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                error = $"DeleteFromDatabase error: {ex.Message}";
                AjouteDebugSQL(error);
                return false;
            }
            finally
            {
                // S'assurer que la connexion est bien fermée
                if (connection != null)
                {
                if (connection.State == ConnectionState.Open)
                    connection.Close();
                connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes rows whose ExpiresAt is strictly before the current UTC time. Returns how many
        /// rows were deleted, so 0 means nothing had expired, or -1 after a logged failure. A row
        /// expiring at exactly this instant is kept here, and ViewbagGetFromDatabaseSQL does not
        /// return it either, because its test is ExpiresAt &gt; now.
        /// </summary>
        public int ViewbagCleanupExpiredEntriesSQL()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                {
                    string sql = "DELETE FROM UserSessionCache WHERE ExpiresAt < @Now";
                    SqlCommand command = new SqlCommand(sql,connection);
                    command.Parameters.Add("@Now",SqlDbType.DateTime).Value = DateTime.UtcNow;

                    int rowsAffected = command.ExecuteNonQuery();
                    command.Dispose();

                    AjouteDebugSQL($"CleanupExpiredEntries Nombre de sessions supprimées : {rowsAffected}");
                    return rowsAffected;
                }
            }
            catch (Exception ex)
            {
                error = $"CleanupExpiredEntries error: {ex.Message}";
                AjouteDebugSQL(error);
                return -1;
            }           
            finally
            {
                // S'assurer que la connexion est bien fermée
                if (connection != null)
                {
                if (connection.State == ConnectionState.Open)
                    connection.Close();
                connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one RefreshTokens row from the token object and returns true once the insert
        /// ran; any exception is logged and gives false. AddWithValue infers each SQL type from the
        /// .NET value. DeviceInfo, IpAddress and LogasEmail become NULL when null, and
        /// GetRefreshToken maps them back to null.
        /// </summary>
        public bool StoreRefreshToken(RefreshToken token)
        {
            using (SqlConnection connection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(
                        @"
                    INSERT INTO RefreshTokens
                   (token, user_id, username, issued_at, expires_at, is_revoked, is_trustedDevice, device_info, ip_address, jwt_id,logasEmail)
                    VALUES
                    (@token, @userId, @username, @issuedAt, @expiresAt, @isRevoked, @isTrustedDevice, @deviceInfo, @ipAddress, @jwtId,@logasEmail)",connection);
                    cmd.Parameters.AddWithValue("@token",token.Token);
                    cmd.Parameters.AddWithValue("@userId",token.UserId);
                    cmd.Parameters.AddWithValue("@username",token.Username);
                    cmd.Parameters.AddWithValue("@issuedAt",token.IssuedAt);
                    cmd.Parameters.AddWithValue("@expiresAt",token.ExpiresAt);
                    cmd.Parameters.AddWithValue("@isRevoked",token.IsRevoked);
                    cmd.Parameters.AddWithValue("@isTrustedDevice",token.IsTrustedDevice);
                    cmd.Parameters.AddWithValue("@deviceInfo",token.DeviceInfo ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@ipAddress",token.IpAddress ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@jwtId",token.JwtId);
                    cmd.Parameters.AddWithValue("@logasEmail",token.LogasEmail ?? (object)DBNull.Value);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("StoreRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }
            // Reached only after the try completed, since the catch returns false before the using
            // block ends.
            return true;
        }

        /// <summary>
        /// Looks up the row whose token equals tokenValue and maps it into a RefreshToken. Columns
        /// are read by name, so the column order of SELECT * does not matter, and only the first
        /// row read is used. Null is returned both when nothing matches and after a logged
        /// exception, such as a NULL in a column passed to Convert.ToInt32 or Convert.ToDateTime.
        /// Revoked or expired tokens are returned as stored, so callers check IsRevoked and
        /// ExpiresAt themselves.
        /// </summary>
        public RefreshToken GetRefreshToken(string tokenValue)
        {
            using (SqlConnection connection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("SELECT * FROM RefreshTokens WHERE token = @token",connection);
                    cmd.Parameters.AddWithValue("@token",tokenValue);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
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
                    // No row matched tokenValue.
                    return null;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("GetRefreshToken error: " + ex.Message);
                    return null;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Sets is_revoked to 1 on the row with this token and returns true when a row was updated.
        /// An already revoked token still matches, so it also reports true. An unknown token and a
        /// logged exception both give false.
        /// </summary>
        public bool RevokeRefreshToken(string tokenValue,string reason = "Révocation explicite")
        {
            using (SqlConnection connection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    connection.Open();

                    SqlCommand cmd = new SqlCommand("UPDATE RefreshTokens SET is_revoked = 1 WHERE token = @token",connection);
                    cmd.Parameters.AddWithValue("@token",tokenValue);
                    int rowsAffected = cmd.ExecuteNonQuery();

                    return rowsAffected > 0;
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("RevokeRefreshToken error: " + ex.Message);
                    return false;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Marks every token of userId as revoked. Returns true whenever the UPDATE ran, including
        /// when the user had no tokens; false only follows a logged exception.
        /// </summary>
        public bool RevokeAllUserRefreshTokens(int userId)
        {
            using (SqlConnection connection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    connection.Open();

                    SqlCommand cmd = new SqlCommand(
                        "UPDATE RefreshTokens SET is_revoked = 1 WHERE user_id = @userId",connection);
                    cmd.Parameters.AddWithValue("@userId",userId);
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
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }
        }



        /// <summary>
        /// Deletes tokens whose expires_at is before the current UTC time, whether revoked or not,
        /// and logs how many were removed. Failures are logged and swallowed, since the method
        /// returns nothing.
        /// </summary>
        public void CleanupExpiredTokens()
        {
            using (SqlConnection connection = new SqlConnection(myConnectionStringRead))
            {
                try
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("DELETE FROM RefreshTokens WHERE expires_at < @now",connection);
                    // The cutoff is DateTime.UtcNow, so the comparison holds only for expires_at
                    // values that were stored in UTC.
                    cmd.Parameters.AddWithValue("@now",DateTime.UtcNow);
                     int nb = cmd.ExecuteNonQuery();
                    AjouteDebugSQL($"CleanupExpiredTokens Nombre de token supprimés : {nb}");
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL("CleanupExpiredTokens error: " + ex.Message);
                    // Ne pas retourner false ici car c'est une action de maintenance optionnelle
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }
        }

        /// <summary>
        /// Asks the open connection's schema collection for tables named tblName. The restriction
        /// array is catalog, owner and table name, and the two nulls let any catalog and schema
        /// match, so a same-named table in another schema also counts. Exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        public bool DoesTableExistSQL(ref SqlConnection myConnection,string tblName)
        {
            bool result = false;

            DataTable dt = myConnection.GetSchema("Tables",new[] { null,null,tblName });
            if (dt.Rows.Count == 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            dt.Dispose();
            return result;
        }

        /// <summary>
        /// Reads at most one row of tblName into a DataTable only to get its column set, then looks
        /// up fldName among those columns. An empty table still fills the columns, so the check
        /// works before any data exists. A missing table makes Fill throw; there is no catch here,
        /// so createFieldSQL's catch receives it.
        /// </summary>
        public bool DoesFieldExistSQL(ref SqlConnection myConnection,string tblName,string fldName)
        {
            bool result = false;
            DataTable dt1 = new DataTable();

            string sql = "Select TOP 1 * from " + tblName;
            SqlDataAdapter da = new SqlDataAdapter(sql,myConnection);
            da.Fill(dt1);
            // IndexOf returns -1 when no column has that name.
            int count = dt1.Columns.IndexOf(fldName);
            if (count == -1)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            dt1.Dispose();
            return result;
        }

        /// <summary>
        /// Creates tableName with a single INTEGER IDENTITY(1,1) primary key column named
        /// indexName, only when DoesTableExistSQL finds no such table. For example, ("Foo", "id")
        /// runs CREATE TABLE Foo ([id] INTEGER IDENTITY(1,1) PRIMARY KEY);. Errors are not caught
        /// here.
        /// </summary>
        public void createTableSQL(ref SqlConnection myConnection,string tableName,string indexName)
        {

            if (!DoesTableExistSQL(ref myConnection,tableName))
            {
                // Closing brackets in indexName are doubled so the name stays inside its [ ]
                // delimiters; for example, a]b becomes [a]]b].
                string sql1 = "CREATE TABLE " + tableName + " ([" + (indexName ?? "").Replace("]", "]]") + "] INTEGER IDENTITY(1,1) PRIMARY KEY);";
                var cmd1 = new SqlCommand(sql1);
                cmd1.Connection = myConnection;
                cmd1.ExecuteNonQuery();
                cmd1.Dispose();
            }
        }

        /// <summary>
        /// Adds column fieldName to tableName when DoesFieldExistSQL does not find it. fieldType is
        /// appended as written, so it may carry a size or nullability; for example, ("Foo", "Bar",
        /// "NVARCHAR(50) NULL") runs ALTER TABLE Foo ADD [Bar] NVARCHAR(50) NULL;. Any error,
        /// including a missing table, is stored in error and logged, not thrown.
        /// </summary>
        public void createFieldSQL(ref SqlConnection myConnection,string tableName,string fieldName,string fieldType)
        {
            try
            {
                if (!DoesFieldExistSQL(ref myConnection,tableName,fieldName))
                {
                    // Utiliser ALTER TABLE pour SQL Server
                    string sql1 = "ALTER TABLE " + tableName + " ADD [" + (fieldName ?? "").Replace("]", "]]") + "] " + fieldType + ";";
                    var cmd1 = new SqlCommand(sql1);
                    cmd1.Connection = myConnection;
                    cmd1.ExecuteNonQuery();
                    cmd1.Dispose();
                }
            }
            catch (Exception ex)
            {

                error = ex.Message;
                AjouteDebugSQL(error);
            }
        }

        /// <summary>
        /// Counts sys.indexes rows joined to their owning object where both names match, so a match
        /// on a same-named table in another schema also counts. Returns false both when nothing is
        /// found and after a logged exception, so a failed check makes CreateIndexSQL attempt the
        /// CREATE.
        /// </summary>
        public bool DoesIndexExistSQL(ref SqlConnection myConnection,string tableName,string indexName)
        {
            bool result = false;

            try
            {
                string sql = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

                SqlCommand cmd = new SqlCommand(sql,myConnection);
                cmd.Parameters.AddWithValue("@TableName",tableName);
                cmd.Parameters.AddWithValue("@IndexName",indexName);

                int count = Convert.ToInt32(cmd.ExecuteScalar());
                result = count > 0;
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "DoesIndexExist error=" + ex.Message;
                AjouteDebugSQL(error);
            }

            return result;
        }

        /// <summary>
        /// Creates a nonclustered index only when DoesIndexExistSQL reports none by that name on
        /// the table. For example, ("Foo", "IX_Foo_Bar", "Bar") runs CREATE INDEX IX_Foo_Bar ON Foo
        /// (Bar);. columnName goes into the parentheses as written, so a comma-separated list gives
        /// a composite index. Errors are stored in error and logged.
        /// </summary>
        public void CreateIndexSQL(ref SqlConnection myConnection,string tableName,string indexName,string columnName)
        {
            try
            {
                if (!DoesIndexExistSQL(ref myConnection,tableName,indexName))
                {
                    string sql = string.Format(@"CREATE INDEX {0} ON {1} ({2});",
                        indexName,tableName,columnName);

                    SqlCommand cmd = new SqlCommand(sql,myConnection);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    AjouteDebugSQL($"Created index {indexName} on table {tableName}");
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL($"Error creating index {indexName}: {error}");
            }
        }

        /// <summary>
        /// Adds a foreign key named FK_{table}_{referencedTable}_{column}; for example, ("Orders",
        /// "CustomerId", "Customers", "Id") gives FK_Orders_Customers_CustomerId. The check looks
        /// up that name in sys.foreign_keys across the database. A key with another name on the
        /// same column does not stop the ALTER, while a same-named key anywhere does. The ALTER
        /// fails when existing rows hold values missing from the referenced column, and that error
        /// is logged like any other.
        /// </summary>
        public void CreateForeignKeySQL(ref SqlConnection myConnection,string tableName,string columnName,string referencedTable,string referencedColumn)
        {
            try
            {
                // Construire un nom unique pour la contrainte
                string constraintName = string.Format("FK_{0}_{1}_{2}",
                    tableName,referencedTable,columnName);

                // Vérifier si la contrainte existe déjà
                string checkSql = @"
            SELECT COUNT(*)
            FROM sys.foreign_keys
            WHERE name = @ConstraintName";

                SqlCommand checkCommand = new SqlCommand(checkSql,myConnection);
                checkCommand.Parameters.AddWithValue("@ConstraintName",constraintName);
                int exists = Convert.ToInt32(checkCommand.ExecuteScalar());
                checkCommand.Dispose();

                if (exists == 0)
                {
                    string sql = string.Format(
                        @"ALTER TABLE {0} 
                           ADD CONSTRAINT {1} 
                           FOREIGN KEY ({2}) REFERENCES {3}({4});",
                        tableName,constraintName,columnName,referencedTable,referencedColumn);

                    SqlCommand cmd = new SqlCommand(sql,myConnection);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    AjouteDebugSQL($"Created foreign key {constraintName} on table {tableName}");
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL($"Error creating foreign key on table {tableName}: {error}");
            }
        }

        /// <summary>
        /// Adds a default named DF_{table}_{column} unless the column already has any default
        /// constraint, found through OBJECT_ID and COL_NAME rather than by name. defaultValue is
        /// written into the SQL as an expression: "0" or "GETUTCDATE()" work as given, but a text
        /// default must be passed with its own single quotes. The default applies only to later
        /// inserts, so existing NULLs stay. Errors are logged, not thrown.
        /// </summary>
        public void AddDefaultConstraintSQL(ref SqlConnection myConnection,string tableName,string columnName,string defaultValue)
        {
            try
            {
                // Nom de la contrainte par défaut
                string constraintName = string.Format("DF_{0}_{1}",tableName,columnName);

                // Vérifier si la contrainte existe déjà
                string checkSql = @"
            SELECT COUNT(*)
            FROM sys.default_constraints
            WHERE parent_object_id = OBJECT_ID(@TableName)
            AND COL_NAME(parent_object_id, parent_column_id) = @ColumnName";

                SqlCommand checkCommand = new SqlCommand(checkSql,myConnection);
                checkCommand.Parameters.AddWithValue("@TableName",tableName);
                checkCommand.Parameters.AddWithValue("@ColumnName",columnName);
                int exists = Convert.ToInt32(checkCommand.ExecuteScalar());
                checkCommand.Dispose();

                if (exists == 0)
                {
                    string sql = string.Format(
                        @"ALTER TABLE {0} ADD CONSTRAINT {1} DEFAULT {2} FOR {3};",
                        tableName,constraintName,defaultValue,columnName);

                    SqlCommand cmd = new SqlCommand(sql,myConnection);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                    AjouteDebugSQL($"Added default constraint for {columnName} in table {tableName}");
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL($"Error adding default constraint for {columnName}: {error}");
            }
        }
    }
}
