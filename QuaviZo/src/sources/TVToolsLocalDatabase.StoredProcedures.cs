/*
 * Installs and calls SQL Server stored procedures that resolve the MediaItems and ScheduleLevels
 * hierarchies, where each row's level column holds its parent's compteur and 0 marks a root; it
 * also counts duplicate rows and adds an index on that level column. The private Create methods
 * run a CREATE PROCEDURE script on a connection the caller supplies. The Ensure methods open their
 * own connection, compare the installed version with the one written in the script, and drop and
 * recreate the procedure when they differ. The query methods open a read connection, call a
 * procedure by name and return a string, an id or counts. All methods except
 * GetDailyDuplicateReport catch their own exceptions, store the message in the shared error field,
 * pass it to AjouteDebugSQL and return a default value instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Runs the CREATE PROCEDURE script for GetMediaFullPath on the caller's open connection
        /// and leaves opening and closing it to the caller. CREATE PROCEDURE fails when a procedure
        /// with that name already exists; that exception, like any other, is caught, stored in
        /// error and logged rather than thrown.
        /// </summary>
        private void CreateGetMediaFullPathProcedure(SqlConnection connection)
        {
            try
            {
                // The procedure walks up from @mediaCompteur. Each pass reads the current row's
                // level, treats it as the parent's compteur, and stops on level 0 or a missing
                // row, so the root row itself ends up in the path. Example: 42 has level 17, 17
                // has level 5, and 5 has level 0; @Path gets 42, 17 and 5 as Level 1, 2 and 3, and
                // reading by Level DESC yields the names for 5\17\42. With @includeTitles = 1, a
                // non-null title replaces the name. An unknown compteur inserts a NULL name, which
                // with the default CONCAT_NULL_YIELDS_NULL setting makes FullPath NULL.
                string createProcSQL = @"
-- Version: 1.0.3
CREATE PROCEDURE GetMediaFullPath
    @mediaCompteur INT,
    @includeTitles BIT = 0  -- Nouveau paramètre pour inclure les titres au lieu des noms si disponibles
AS
BEGIN
    SET NOCOUNT ON;

    -- Table temporaire pour stocker le chemin
    DECLARE @Path TABLE (Level INT IDENTITY(1,1), Compteur INT, Name NVARCHAR(255), Title NVARCHAR(255));
    
    -- Variable pour parcourir la hiérarchie
    DECLARE @CurrentCompteur INT = @mediaCompteur;
    DECLARE @CurrentLevel INT;
    DECLARE @CurrentName NVARCHAR(255);
    DECLARE @CurrentTitle NVARCHAR(255);
    DECLARE @RootFound BIT = 0;
    
    -- Récupérer les informations du média initial (avec ORDER BY pour être cohérent)
    SELECT TOP 1 @CurrentName = name, @CurrentTitle = title
    FROM [MediaItems]
    WHERE compteur = @mediaCompteur
    ORDER BY compteur ASC;
    
    -- Insérer le média initial dans le chemin
    INSERT INTO @Path (Compteur, Name, Title)
    VALUES (@mediaCompteur, @CurrentName, @CurrentTitle);
    
    -- Remonter la hiérarchie jusqu'à atteindre la racine (level = 0)
    WHILE (@RootFound = 0)
    BEGIN
        -- Obtenir le parent (level) du média courant
        SET @CurrentLevel = NULL;
        SELECT TOP 1 @CurrentLevel = level
        FROM [MediaItems]
        WHERE compteur = @CurrentCompteur
        ORDER BY compteur ASC;
        
        -- Si level = 0, nous avons atteint la racine
        IF @CurrentLevel = 0 OR @CurrentLevel IS NULL
        BEGIN
            SET @RootFound = 1;
            BREAK;
        END
        
        -- Mettre à jour le compteur courant pour le parent
        SET @CurrentCompteur = @CurrentLevel;
        
        -- Récupérer le nom et titre du parent
        SELECT TOP 1 @CurrentName = name, @CurrentTitle = title
        FROM [MediaItems]
        WHERE compteur = @CurrentCompteur
        ORDER BY compteur ASC;
        
        -- Ajouter le parent au chemin
        INSERT INTO @Path (Compteur, Name, Title)
        VALUES (@CurrentCompteur, @CurrentName, @CurrentTitle);
    END
    
    -- Construire le chemin complet
    DECLARE @FullPath NVARCHAR(MAX) = '';
    
    -- Parcourir le chemin en ordre inverse (de la racine jusqu'au média)
    IF @includeTitles = 1
    BEGIN
        -- Utiliser les titres quand disponibles, sinon les noms
        SELECT @FullPath = @FullPath + 
            CASE 
                WHEN @FullPath = '' THEN ISNULL(Title, Name)
                ELSE '\' + ISNULL(Title, Name)
            END
        FROM @Path
        ORDER BY Level DESC;
    END
    ELSE
    BEGIN
        -- Utiliser uniquement les noms
        SELECT @FullPath = @FullPath + 
            CASE 
                WHEN @FullPath = '' THEN Name
                ELSE '\' + Name
            END
        FROM @Path
        ORDER BY Level DESC;
    END
    
    -- Retourner le chemin complet
    SELECT @FullPath AS FullPath;
END";
                SqlCommand cmd = new SqlCommand(createProcSQL, connection);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // error is assigned by every failing method here, so it only ever holds the most
                // recent failure message.
                error = "CreateGetMediaFullPathProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
        
        /// <summary>
        /// Creates the nonclustered index IX_MediaItems_Level only when DoesIndexExist reports it
        /// missing, so repeated calls just repeat the lookup. The procedures in this class filter
        /// MediaItems by level at every parent step and in the duplicate grouping, and this index
        /// covers that column. It opens its own connection with myConnectionString and releases it
        /// in finally.
        /// </summary>
        public void EnsureLevelIndexExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                connection.Open();
                
                // DoesIndexExist returns false when its own query fails, so a CREATE is then
                // attempted; if the index does exist after all, the resulting SQL error is caught
                // and logged below.
                bool indexExists = DoesIndexExist(connection, "MediaItems", "IX_MediaItems_Level");
                if (!indexExists)
                {
                    string createIndexSQL = @"
                CREATE NONCLUSTERED INDEX IX_MediaItems_Level
                ON [MediaItems] ([level])";
                    
                    SqlCommand cmd = new SqlCommand(createIndexSQL, connection);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    
                    AjouteDebugSQL("Index IX_MediaItems_Level créé avec succès sur la table MediaItems.");
                }
            }
            catch (Exception ex)
            {
                error = "EnsureLevelIndexExists error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // Close runs only on an open connection, and Dispose runs in every case. The
                // connection is therefore released whether Open, the lookup or the CREATE failed.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }
        
        private void CreateGetMediaIdFromPathProcedure(SqlConnection connection)
        {
            try
            {
                // The script strips one pair of surrounding single quotes, turns each double
                // backslash into one, splits on backslash and drops empty segments, so a leading
                // or trailing separator changes nothing. It resolves the root by title and each
                // later segment by name, case-insensitively, among rows whose level equals the
                // current id, taking the lowest compteur when names repeat. Example:
                // 'Medias\\Clips\\intro' becomes Medias, Clips and intro; with root 3, a child
                // clips at 40 under 3 and intro at 41 under 40, MediaId is 41. A missing segment
                // raises an error listing up to ten child names.
                string createProcSQL = @"
-- Version: 1.0.3
CREATE PROCEDURE GetMediaIdFromPath
    @fullPath NVARCHAR(MAX),
    @type INT = 1  -- Paramètre de type avec valeur par défaut 1 (Medias)
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Nettoyer le chemin d'entrée
    DECLARE @CleanPath NVARCHAR(MAX) = @fullPath;
    
    -- Supprimer le préfixe N' si présent
    IF LEFT(@CleanPath, 3) = 'N''' 
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 4, LEN(@CleanPath) - 4);
    END
    
    -- Supprimer les guillemets simples au début et à la fin si présents
    IF LEFT(@CleanPath, 1) = '''' AND RIGHT(@CleanPath, 1) = ''''
    BEGIN
        SET @CleanPath = SUBSTRING(@CleanPath, 2, LEN(@CleanPath) - 2);
    END
    
    -- Remplacer les doubles backslashes par des simples
    SET @CleanPath = REPLACE(@CleanPath, '\\', '\');
    
    -- Traiter le chemin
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
    
    -- Déterminer le nom racine attendu en fonction du type
    DECLARE @ExpectedRootName NVARCHAR(255);
    
    IF @type = 0 
        SET @ExpectedRootName = 'Designs';
    ELSE IF @type = 1
        SET @ExpectedRootName = 'Medias';
    ELSE IF @type = 3
        SET @ExpectedRootName = 'Commands';
    ELSE IF @type = 5
        SET @ExpectedRootName = 'Databases';
    ELSE
    BEGIN
        RAISERROR('Type racine non valide. Les valeurs acceptées sont 0 (Designs), 1 (Medias), 3 (Commands), 5 (Databases)', 16, 1);
        RETURN;
    END
    
    -- Vérifier si le chemin commence par la racine attendue
    DECLARE @RootName NVARCHAR(255);
    SELECT @RootName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS rn FROM @PathParts) p WHERE rn = 1;
    
    IF @RootName IS NULL OR LOWER(@RootName) <> LOWER(@ExpectedRootName)
    BEGIN
        -- Le chemin doit commencer par la racine attendue
        RAISERROR('Le chemin doit commencer par ''%s'' pour le type %d', 16, 1, @ExpectedRootName, @type);
        RETURN;
    END
    
    -- Obtenir le compteur de la racine en fonction du type
    DECLARE @MediasId INT;
    SELECT TOP 1 @MediasId = compteur 
    FROM MediaItems 
    WHERE LOWER(title) = LOWER(@ExpectedRootName)
      AND level = 0 
      AND type = @type
      AND dirType = 1
    ORDER BY compteur ASC;  -- Toujours sélectionner le premier record par compteur
    
    IF @MediasId IS NULL
    BEGIN
        RAISERROR('Dossier racine ''%s'' introuvable dans la base de données (title=''%s'', level=0, type=%d, dirType=1)', 
                  16, 1, @ExpectedRootName, @ExpectedRootName, @type);
        RETURN;
    END
    
    PRINT 'Dossier racine ' + @ExpectedRootName + ' trouvé avec ID=' + CAST(@MediasId AS VARCHAR);
    
    -- Commencer la navigation à partir de la racine trouvée
    DECLARE @CurrentId INT = @MediasId;
    DECLARE @NextName NVARCHAR(255);
    DECLARE @PartIndex INT = 2; -- Commencer après la racine
    
    -- Parcourir chaque segment du chemin
    WHILE @PartIndex <= @TotalParts
    BEGIN
        SELECT @NextName = Name FROM (SELECT Name, ROW_NUMBER() OVER (ORDER BY Id) AS rn FROM @PathParts) p WHERE rn = @PartIndex;
        
        -- Vérifier si le nom n'est pas vide
        IF LEN(ISNULL(@NextName, '')) > 0
        BEGIN
            -- Chercher l'élément avec le plus petit compteur dont le level correspond au compteur actuel
            DECLARE @NextId INT = NULL;
            
            SELECT TOP 1 @NextId = compteur
            FROM MediaItems
            WHERE LOWER(name) = LOWER(@NextName)
              AND level = @CurrentId
            ORDER BY compteur ASC;
            
            IF @NextId IS NULL
            BEGIN
                -- Aucune correspondance trouvée, afficher les options disponibles
                DECLARE @AvailableOptions NVARCHAR(4000) = '';
                SELECT TOP 10 @AvailableOptions = @AvailableOptions + name + ', '
                FROM MediaItems
                WHERE level = @CurrentId;
                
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
    SELECT @CurrentId AS MediaId;
END";

                SqlCommand cmd = new SqlCommand(createProcSQL, connection);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateGetMediaIdFromPathProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
        
        /// <summary>
        /// Counts sys.indexes rows joined to sys.objects on object_id where both the table name and
        /// the index name match, so any table named tableName qualifies, whatever its schema. On an
        /// exception it logs and returns false, which the caller cannot tell apart from a missing
        /// index.
        /// </summary>
        private bool DoesIndexExist(SqlConnection connection, string tableName, string indexName)
        {
            bool exists = false;
            
            try
            {
                string query = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";
                
                SqlCommand cmd = new SqlCommand(query, connection);
                cmd.Parameters.AddWithValue("@TableName", tableName);
                cmd.Parameters.AddWithValue("@IndexName", indexName);
                
                // COUNT(1) comes back as a SQL int, so the direct cast to int holds. The names are
                // bound as parameters rather than concatenated into the query text.
                int count = (int)cmd.ExecuteScalar();
                exists = count > 0;
                
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "DoesIndexExist error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            
            return exists;
        }
        
        public string GetMediaFullPathSQL(int mediaCompteur)
        {
            string fullPath = string.Empty;
            SqlConnection connection = null;
            
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                SqlCommand command = new SqlCommand("GetMediaFullPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@mediaCompteur", SqlDbType.Int).Value = mediaCompteur;
                
                object result = command.ExecuteScalar();
                // ExecuteScalar gives null when there is no row and DBNull.Value when FullPath is
                // NULL; in both cases fullPath stays empty.
                if (result != null && result != DBNull.Value)
                {
                    fullPath = result.ToString();
                }
                
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "GetMediaFullPath error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            
            return fullPath;
        }
        
        /// <summary>
        /// Resolves a backslash path to a MediaItems compteur through GetMediaIdFromPath, with type
        /// choosing the root folder (default 1, Medias). It returns -1 when the path cannot be
        /// resolved: the procedure's RAISERROR for a bad type, a wrong root or a missing segment
        /// arrives as a SqlException, which is caught and logged together with the path.
        /// </summary>
        public int GetIDFromNameSQL(string fullPath, int type = 1)
        {
            int mediaId = -1;
            SqlConnection connection = null;
            
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                SqlCommand command = new SqlCommand("GetMediaIdFromPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                // Size -1 declares the parameter as NVARCHAR(MAX) to match @fullPath. A null path
                // is sent as an empty string, which splits into no segments and so fails the root
                // check, giving -1.
                command.Parameters.Add("@fullPath", SqlDbType.NVarChar, -1).Value = fullPath ?? "";
                command.Parameters.Add("@type", SqlDbType.Int).Value = type;
                
                // MediaId is the first column of the first row. The procedure's PRINT output
                // travels as an informational message, not as a row, so it does not take that
                // place.
                object result = command.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                {
                    mediaId = Convert.ToInt32(result);
                }
                
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "GetIDFromName error=" + ex.Message + " for " + fullPath;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            
            return mediaId;
        }
        
        /// <summary>
        /// Makes sure FindDuplicateMediaItems exists in the version this class embeds. An installed
        /// procedure whose version, as reported by GetProcedureVersion, is not 1.0.3 is dropped and
        /// recreated, and a missing one is created. It opens its own connection with
        /// myConnectionString, so it can run while the caller holds another connection, as
        /// FindDuplicateItems does.
        /// </summary>
        public void EnsureFindDuplicateMediaItemsProcedureExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                connection.Open();
                
                bool procExists = DoesProcedureExist(connection, "FindDuplicateMediaItems");
                string currentVersion = string.Empty;
                
                // Vérifier si la procédure existe et sa version
                if (procExists)
                {
                    // Récupérer la version actuelle
                    currentVersion = GetProcedureVersion(connection, "FindDuplicateMediaItems");
                    
                    // Supprimer si la version est ancienne ou les deux
                    if (currentVersion != "1.0.3")
                    {
                        // 1.0.3 is the same string written in the Version header of
                        // CreateFindDuplicateMediaItemsProcedure's script. Changing the script
                        // means changing both, so the installed procedure is replaced once instead
                        // of staying stale.
                        DropProcedure(connection, "FindDuplicateMediaItems");
                        // Clearing the flag sends a dropped procedure into the create branch
                        // below, so the drop and the create run on the same connection.
                        procExists = false;
                    }
                }
                
                // Créer la procédure si elle n'existe pas ou a été supprimée
                if (!procExists)
                {
                    CreateFindDuplicateMediaItemsProcedure(connection);
                    AjouteDebugSQL("Procédure stockée FindDuplicateMediaItems créée avec succès.");
                }
            }
            catch (Exception ex)
            {
                error = "EnsureFindDuplicateMediaItemsProcedureExists error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Runs the CREATE PROCEDURE script for FindDuplicateMediaItems on the connection passed in
        /// by EnsureFindDuplicateMediaItemsProcedureExists after any drop. Errors are logged, not
        /// thrown.
        /// </summary>
        private void CreateFindDuplicateMediaItemsProcedure(SqlConnection connection)
        {
            try
            {
                // Duplicates are rows that share both level (the parent) and name, leaving level-0
                // roots out. @FirstItems keeps the lowest compteur of each such group as the
                // original, and every other row in the group counts as a duplicate. Example: rows
                // 41, 55 and 60, all named intro under parent 40, give one group with original 41
                // and TotalDuplicateRecords 2. The summary row comes first. With @DetailedResults
                // = 1, two more result sets follow: the ten largest groups with their ids joined
                // by commas, then the full duplicate rows.
                string createProcSQL = @"
-- Version: 1.0.3
CREATE PROCEDURE FindDuplicateMediaItems
    @DetailedResults BIT = 0  -- 0 = résumé simple, 1 = résultats détaillés
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Table temporaire pour stocker les premiers enregistrements (à exclure des résultats)
    DECLARE @FirstItems TABLE (
        Compteur INT, 
        Level INT,
        Name NVARCHAR(255)
    );
    
    -- Insérer dans la table temporaire le premier enregistrement (compteur le plus petit) pour chaque groupe
    -- Exclure les éléments avec level=0 (racines)
    INSERT INTO @FirstItems (Compteur, Level, Name)
    SELECT MIN(compteur) AS Compteur, level, name
    FROM MediaItems
    WHERE level <> 0  -- Exclure les éléments racines
    GROUP BY level, name
    HAVING COUNT(*) > 1;
    
    -- Calculer le nombre total de doublons (sans compter le premier de chaque groupe)
    DECLARE @DuplicateCount INT;
    SELECT @DuplicateCount = COUNT(*)
    FROM MediaItems m
    INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
    WHERE m.compteur > f.Compteur;
    
    -- Calculer le nombre de groupes avec des doublons
    DECLARE @GroupCount INT;
    SELECT @GroupCount = COUNT(*)
    FROM @FirstItems;
    
    -- Retourner simplement le résumé
    SELECT 
        @GroupCount AS GroupsWithDuplicates,
        @DuplicateCount AS TotalDuplicateRecords;
    
    -- Si les résultats détaillés sont demandés, les fournir également
    IF @DetailedResults = 1
    BEGIN
        -- Top groupes avec le plus de doublons
        SELECT TOP 10
            m.level AS ParentId,
            m.name AS FileName,
            COUNT(*) AS DuplicateCount,
            MIN(m.compteur) AS FirstItemId,
            STRING_AGG(m.compteur, ', ') AS DuplicateIds,
            MAX(m.lastModified) AS LastChangeDate
        FROM MediaItems m
        INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
        GROUP BY m.level, m.name
        ORDER BY COUNT(*) DESC, m.level, m.name;
        
        -- Tous les doublons (la liste complète)
        SELECT m.*
        FROM MediaItems m
        INNER JOIN @FirstItems f ON m.level = f.Level AND m.name = f.Name
        WHERE m.compteur > f.Compteur
        ORDER BY m.level, m.name, m.compteur;
    END
END";
                SqlCommand cmd = new SqlCommand(createProcSQL, connection);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateFindDuplicateMediaItemsProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
        
        /// <summary>
        /// Returns the group and duplicate counts from the first result set of
        /// FindDuplicateMediaItems. It first calls EnsureFindDuplicateMediaItemsProcedureExists,
        /// which uses its own connection, so the procedure matches the embedded version before it
        /// is executed here. On any failure, the result is returned as constructed, with the counts
        /// DuplicateItemsResult starts with.
        /// </summary>
        public DuplicateItemsResult FindDuplicateItems(bool detailedResults = false)
        {
            DuplicateItemsResult result = new DuplicateItemsResult();
            SqlConnection connection = null;
            
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                EnsureFindDuplicateMediaItemsProcedureExists();
                
                SqlCommand command = new SqlCommand("FindDuplicateMediaItems", connection);
                command.CommandType = CommandType.StoredProcedure;
                // detailedResults only changes what the procedure sends back. The reader below
                // reads just the summary row, so the extra result sets are left unread when the
                // reader is disposed.
                command.Parameters.Add("@DetailedResults", SqlDbType.Bit).Value = detailedResults ? 1 : 0;
                
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Lire le premier ensemble de résultats (résumé)
                    if (reader.Read())
                    {
                        // GetInt32 matches the INT columns of the summary row. With no row, both
                        // fields keep their initial values.
                        result.GroupsWithDuplicates = reader.GetInt32(0);
                        result.TotalDuplicateRecords = reader.GetInt32(1);
                    }
                }
                
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "FindDuplicateItems error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            
            return result;
        }

        
        /// <summary>
        /// Builds a text summary from FindDuplicateItems(false), stamped with the local date in
        /// yyyy-MM-dd form. FindDuplicateItems catches its own database errors, so such a failure
        /// shows up here as the counts of an unfilled result, not as error text. This catch returns
        /// an error line only for exceptions that still escape.
        /// </summary>
        public string GetDailyDuplicateReport()
        {
            try
            {
                // Obtenir un rapport simple plutôt que détaillé
                DuplicateItemsResult result = FindDuplicateItems(false);
                
                // Construire le rapport
                string report = "=== Rapport quotidien des doublons (" + DateTime.Now.ToString("yyyy-MM-dd") + ") ===\n";
                report += "Groupes avec doublons: " + result.GroupsWithDuplicates.ToString() + "\n";
                report += "Total d'enregistrements dupliqués: " + result.TotalDuplicateRecords.ToString() + "\n";
                
                // Status bands on TotalDuplicateRecords: 0 is clean, 1 to 9 is a warning, and 10
                // or more is serious; for example, 7 duplicates give the warning line.
                if (result.TotalDuplicateRecords == 0)
                {
                    report += "\nStatut: ✅ Aucun doublon détecté";
                }
                else if (result.TotalDuplicateRecords < 10)
                {
                    report += "\nStatut: ⚠\uFE0F Quelques doublons détectés";
                }
                else
                {
                    report += "\nStatut: ❌ Nombre important de doublons détectés";
                }
                
                return report;
            }
            catch (Exception ex)
            {
                return "Erreur lors de la génération du rapport: " + ex.Message;
            }
        }
        
        /// <summary>
        /// Follows the same install-or-upgrade sequence as
        /// EnsureFindDuplicateMediaItemsProcedureExists, for GetFullScheduleLevelName at version
        /// 1.1.2. Here the connection comes from myConnectionStringRead, which must therefore allow
        /// DROP and CREATE PROCEDURE for an upgrade to succeed.
        /// </summary>
        public void EnsureGetFullScheduleLevelNameProcedureExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                bool procExists = DoesProcedureExist(connection, "GetFullScheduleLevelName");
                string currentVersion = string.Empty;
                
                // Vérifier si la procédure existe et sa version
                if (procExists)
                {
                    // Récupérer la version actuelle
                    currentVersion = GetProcedureVersion(connection, "GetFullScheduleLevelName");
                    
                    // Supprimer si la version est ancienne ou les deux
                    if (currentVersion != "1.1.2")
                    {
                        // Same rule as above: "1.1.2" must match the header in
                        // CreateGetFullScheduleLevelNameProcedure, or the drop and recreate
                        // repeats on every call.
                        DropProcedure(connection, "GetFullScheduleLevelName");
                        procExists = false;
                    }
                }
                
                // Créer la procédure si elle n'existe pas ou a été supprimée
                if (!procExists)
                {
                    CreateGetFullScheduleLevelNameProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetFullScheduleLevelName créée avec succès.");
                }
            }
            catch (Exception ex)
            {
                error = "EnsureGetFullScheduleLevelNameProcedureExists error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }
        
       /// <summary>
       /// Runs the CREATE PROCEDURE script for GetFullScheduleLevelName on the caller's connection
       /// and logs any failure instead of throwing.
       /// </summary>
       private void CreateGetFullScheduleLevelNameProcedure(SqlConnection connection)
{
    try
    {
        // The procedure returns an empty FullName for an unknown @LevelId or a level-0 row.
        // Otherwise it walks up ScheduleLevels through level as GetMediaFullPath does, keeping the
        // root reached at the end. When @UserHeadLevel is neither NULL nor 0, a parent whose
        // masterLevel differs is left out of the path, but the walk still passes through it to
        // that parent's own parent. The last path element gets no trailing backslash.
        string createProcSQL = @"
-- Version: 1.1.2
CREATE PROCEDURE GetFullScheduleLevelName
    @LevelId INT,
    @CompanyId INT = NULL,
    @UserHeadLevel INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    
    -- Table temporaire pour stocker le chemin
    DECLARE @Path TABLE (Level INT IDENTITY(1,1), Compteur INT, Name NVARCHAR(255));
    
    -- Variables pour parcourir la hiérarchie
    DECLARE @CurrentId INT = @LevelId;
    DECLARE @CurrentLevel INT;
    DECLARE @CurrentName NVARCHAR(255);
    DECLARE @IsRootLevel BIT = 0;
    
    -- Vérifier si le niveau existe
    IF NOT EXISTS (SELECT 1 FROM ScheduleLevels WHERE compteur = @LevelId)
    BEGIN
        SELECT '' AS FullName;
        RETURN;
    END
    
    -- Vérifier si c'est un niveau racine (master level)
    SELECT @IsRootLevel = CASE WHEN level = 0 THEN 1 ELSE 0 END
    FROM ScheduleLevels 
    WHERE compteur = @LevelId;
    
    -- Si c'est un niveau racine, retourner une chaîne vide comme dans le code original
    IF @IsRootLevel = 1
    BEGIN
        SELECT '' AS FullName;
        RETURN;
    END
    
    -- Récupérer les informations du niveau initial
    SELECT TOP 1 @CurrentName = name
    FROM ScheduleLevels
    WHERE compteur = @LevelId
    ORDER BY compteur ASC;
    
    -- Insérer le niveau initial dans le chemin
    INSERT INTO @Path (Compteur, Name)
    VALUES (@LevelId, @CurrentName);
    
    -- Monter dans la hiérarchie jusqu'à atteindre la racine (level = 0)
    WHILE (1=1)
    BEGIN
        -- Obtenir le parent (level) du niveau courant
        SET @CurrentLevel = NULL;
        SELECT TOP 1 @CurrentLevel = level
        FROM ScheduleLevels
        WHERE compteur = @CurrentId
        ORDER BY compteur ASC;
        
        -- Si level = 0, nous avons atteint la racine ou si le level n'existe pas, sortir
        IF @CurrentLevel = 0 OR @CurrentLevel IS NULL
        BEGIN
            BREAK;
        END
        
        -- Mettre à jour l'ID courant pour le parent
        SET @CurrentId = @CurrentLevel;
        
        -- Vérifier si ce niveau est accessible pour l'utilisateur
        -- Appliquer la logique de filtrage par masterLevel si @UserHeadLevel est spécifié
        IF @UserHeadLevel IS NOT NULL AND @UserHeadLevel <> 0
        BEGIN
            DECLARE @MasterLevel INT;
            SELECT @MasterLevel = masterLevel FROM ScheduleLevels WHERE compteur = @CurrentId;
            
            IF @MasterLevel <> @UserHeadLevel
            BEGIN
                -- Si le masterLevel ne correspond pas, on ignore ce niveau
                CONTINUE;
            END
        END
        
        -- Récupérer le nom du parent
        SELECT TOP 1 @CurrentName = name
        FROM ScheduleLevels
        WHERE compteur = @CurrentId
        ORDER BY compteur ASC;
        
        -- Ajouter le parent au chemin
        INSERT INTO @Path (Compteur, Name)
        VALUES (@CurrentId, @CurrentName);
    END
    
    -- Construire le chemin complet en partant du plus haut niveau (sauf racine)
    DECLARE @FullPath NVARCHAR(MAX) = '';

    -- Parcourir le chemin en ordre inverse
    SELECT @FullPath = @FullPath +
        CASE
            WHEN Id = MAX(Id) OVER() THEN Name
            ELSE Name + '\'
        END
    FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY Level DESC) AS Id, Name
        FROM @Path
    ) AS SortedPath
    ORDER BY Id;

    -- Retirer le préfixe Master Level si présent (utiliser LEFT au lieu de LIKE pour éviter les problèmes d'échappement)
    IF LEFT(@FullPath, 13) = 'Master Level\'
    BEGIN
        SET @FullPath = SUBSTRING(@FullPath, 14, LEN(@FullPath) - 13);
    END

    -- Retourner le chemin complet
    SELECT @FullPath AS FullName;
END";
                SqlCommand cmd = new SqlCommand(createProcSQL, connection);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateGetFullScheduleLevelNameProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
        
        /// <summary>
        /// Returns the backslash path of a schedule level, top first, without the Master Level
        /// prefix. Example: 12 named Morning has level 7, 7 named Sport has level 2, and 2 named
        /// Master Level has level 0. The path rows are 12, 7 and 2; the string is built in reverse
        /// as Master Level\Sport\Morning, and dropping its first 13 characters leaves
        /// Sport\Morning. A root level, an unknown id or any failure gives an empty string.
        /// </summary>
        public string GetFullScheduleLevelName(int levelId, TVTUser user = null)
        {
            string fullName = string.Empty;
            SqlConnection connection = null;
            
            this.AjouteDebugSQL("GetFullScheduleLevelName levelId=" + levelId.ToString());
            
            try
            {
                // The ensure step runs on every call, before the read connection is opened, so a
                // procedure with another version is replaced before it is used; this adds at least
                // one extra connection per call.
                EnsureGetFullScheduleLevelNameProcedureExists();
                
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();
                
                SqlCommand command = new SqlCommand("GetFullScheduleLevelName", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@LevelId", SqlDbType.Int).Value = levelId;
                
                // Without a user, @UserHeadLevel is not sent, and its NULL default turns off
                // masterLevel filtering; inside the procedure, a headLevel of 0 turns it off as
                // well.
                if (user != null)
                {
                    command.Parameters.Add("@UserHeadLevel", SqlDbType.Int).Value = user.headLevel;
                }
                
                object result = command.ExecuteScalar();
                if (result != null && result != DBNull.Value)
                {
                    fullName = result.ToString();
                }
                
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "GetFullScheduleLevelName error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            
            // Traiter le résultat pour supprimer le préfixe "Master Level\" si présent
            if (fullName != null && fullName != "")
            {
                // The procedure already removes one leading Master Level\ prefix, so this only
                // changes a result that still starts with it. 13 is the prefix length including
                // the backslash, which the C# literal writes as \\.
                if (fullName.StartsWith("Master Level\\"))
                {
                    fullName = fullName.Substring(13); // Longueur de "Master Level\"
                }
            }
            
            // This runs after the finally block, so the debug log shows the final, possibly empty,
            // result even when the call failed.
            this.AjouteDebugSQL("GetFullScheduleLevelName res=" + fullName);
            
            return fullName;
        }
    }
}
