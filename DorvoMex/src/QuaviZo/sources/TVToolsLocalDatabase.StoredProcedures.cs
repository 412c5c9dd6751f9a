/*
 * Installs and calls SQL Server stored procedures and an index over the MediaItems and
 * ScheduleLevels tables, where each row's level column holds the compteur of its parent and 0
 * marks a root. The private Create methods run fixed CREATE PROCEDURE texts on a connection the
 * caller has already opened. For FindDuplicateMediaItems and GetFullScheduleLevelName, the Ensure
 * methods open a connection, compare the installed version text, and drop then recreate the
 * procedure when it differs. The public lookup methods open their own connection, call a procedure
 * and turn its scalar or first row into a C# value. Apart from the daily report, each catch writes
 * a message to the shared error field and to AjouteDebugSQL instead of rethrowing, so callers only
 * see failures as empty strings, -1 or default counts.
 */
using System;
using System.Data.SqlServerCe;
using System.Data;
using ChilkatMod;
using TVTlib3;
using DorvoMex.export;
using System.IO;
using System.Web.Http;
using System.Net.Http;
using System.Data.SqlClient;
using System.ServiceProcess;
using System.Runtime.Remoting.Messaging;
using static TVTlib3.Helper;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Removes a stored procedure by name so a newer text can be created in its place; the
        /// caller owns and keeps the open connection.
        /// </summary>
        private void DropProcedure(System.Data.SqlClient.SqlConnection connection, string procedureName)
        {
            try
            {
                // OBJECT_ID with type 'P' returns NULL when no stored procedure of that name
                // exists, so the statement does nothing instead of failing for an absent
                // procedure. The name is formatted straight into the SQL text, which is why only
                // fixed names are passed in this file.
                string dropProcedureQuery = string.Format("IF OBJECT_ID('dbo.{0}', 'P') IS NOT NULL DROP PROCEDURE dbo.{1}",
                    procedureName, procedureName);

                // The command runs on the caller's connection, so the drop is visible to the
                // CREATE that follows on the same connection.
                SqlCommand command = new SqlCommand(dropProcedureQuery, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown. The Ensure callers still go on to the CREATE,
                // which then fails on the existing procedure and is logged in turn.
                error = "DropProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }

        /// <summary>
        /// Creates GetMediaFullPath on the given open connection. It fails and is logged if a
        /// procedure of that name already exists, since nothing here drops it first.
        /// </summary>
        private void CreateGetMediaFullPathProcedure(System.Data.SqlClient.SqlConnection connection)
        {
            // The procedure walks up from the media row through each parent compteur stored in
            // level. It records the start row and every ancestor, including the root whose own
            // level is 0, then joins their names from root to leaf. For example, 42 (a.mp4, level
            // 17), then 17 (Clips, level 3), then 3 (Medias, level 0) fill @Path as 1=42, 2=17,
            // 3=3. Read in Level DESC order, this gives Medias\Clips\a.mp4. For an unknown
            // compteur, the single inserted Name is NULL, so @FullPath becomes NULL.
            try
            {
                // Créer une procédure stockée SQL pour récupérer le chemin complet d'un média avec plus d'options de recherche
                string createProcedureQuery = @"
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

                // The whole text, including the leading version comment, is sent as one batch,
                // because CREATE PROCEDURE must be the first statement of its batch apart from
                // comments.
                SqlCommand command = new SqlCommand(createProcedureQuery, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateGetMediaFullPathProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }


        /// <summary>
        /// Adds a nonclustered index on MediaItems.level, the column the procedures here filter,
        /// join and group on to find the children of a parent. Failures are only logged.
        /// </summary>
        public void EnsureLevelIndexExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                // The existence check and the CREATE INDEX share this connection, so the check
                // sees the same database the index is created in.
                connection.Open();

                // Vérifier si l'index existe déjà
                bool indexExists = DoesIndexExist(connection, "MediaItems", "IX_MediaItems_Level");

                // Si l'index n'existe pas, le créer
                if (!indexExists)
                {
                    // The index name is formatted into the DDL because identifiers cannot be
                    // passed as SQL parameters.
                    string createIndexQuery = string.Format(@"
                CREATE NONCLUSTERED INDEX {0}
                ON [MediaItems] ([level])", "IX_MediaItems_Level");

                    SqlCommand command = new SqlCommand(createIndexQuery, connection);
                    command.ExecuteNonQuery();
                    command.Dispose();

                    AjouteDebugSQL(string.Format("Index {0} créé avec succès sur la table {1}.",
                        "IX_MediaItems_Level", "MediaItems"));
                }
            }
            catch (Exception ex)
            {
                error = "EnsureLevelIndexExists error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                // The finally block closes and disposes the connection on both the success path
                // and the error path, including when Open itself threw.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates GetMediaIdFromPath, the reverse of GetMediaFullPath: it maps a backslash path
        /// back to a compteur. Like the other Create methods, it fails and is logged if the
        /// procedure already exists.
        /// </summary>
        private void CreateGetMediaIdFromPathProcedure(System.Data.SqlClient.SqlConnection connection)
        {
            // The procedure strips an N'...' or '...' wrapper, turns \\ into \, splits on \, and
            // drops empty parts, so leading, trailing or doubled separators are ignored. The first
            // part must equal the root name for @type (Medias for 1), compared in lower case. That
            // root is looked up by title with level 0, a matching type and dirType 1, while every
            // later part is matched by name under the current id. Ties take the lowest compteur.
            // Example: Medias\Clips\a.mp4 finds the root, then Clips under it, then a.mp4 under
            // Clips, and returns that row's compteur. A path of only Medias returns the root id.
            try
            {
                // Créer une procédure stockée SQL pour récupérer l'ID (compteur) à partir d'un chemin complet
                string createProcedureQuery = @"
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

                // A RAISERROR of severity 16 inside this procedure reaches SqlClient as a
                // SqlException, which is how a caller sees a bad root or a missing segment.
                SqlCommand command = new SqlCommand(createProcedureQuery, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateGetMediaIdFromPathProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }


        /// <summary>
        /// Returns true when sys.indexes holds an index with the given name on an object with the
        /// given table name. It returns false when there is no such index and also when the query
        /// throws.
        /// </summary>
        private bool DoesIndexExist(System.Data.SqlClient.SqlConnection connection, string tableName, string indexName)
        {
            bool result = false;
            try
            {
                // The lookup matches on object name only, not on schema, so a same-named table in
                // another schema also counts.
                string checkIndexQuery = @"
            SELECT COUNT(1)
            FROM sys.indexes i
            INNER JOIN sys.objects o ON i.object_id = o.object_id
            WHERE o.name = @TableName
            AND i.name = @IndexName";

                SqlCommand command = new SqlCommand(checkIndexQuery, connection);
                // Table and index names go in as parameters here because they are compared as
                // values, not used as identifiers.
                command.Parameters.AddWithValue("@TableName", tableName);
                command.Parameters.AddWithValue("@IndexName", indexName);

                // COUNT(1) comes back as a SQL int, so the unboxing cast to int matches the
                // scalar's type.
                int count = (int)command.ExecuteScalar();
                result = count > 0;
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "DoesIndexExist error=" + ex.Message;
                AjouteDebugSQL(error);
            }

            return result;
        }

        public string GetMediaFullPathSQL(int mediaCompteur)
        {
            string result = string.Empty;
            SqlConnection connection = null;

            try
            {
                // Uses the read connection string, since the procedure only reads.
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                SqlCommand command = new SqlCommand("GetMediaFullPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@mediaCompteur", SqlDbType.Int).Value = mediaCompteur;

                // ExecuteScalar takes the first column of the first row, which is the procedure's
                // single FullPath value.
                object resultObj = command.ExecuteScalar();
                // The procedure yields a NULL path when the start row has a NULL name or does not
                // exist; that arrives as DBNull and leaves the result empty.
                if (resultObj != null && resultObj != DBNull.Value)
                {
                    result = resultObj.ToString();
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

            return result;
        }

        /// <summary>
        /// Resolves a backslash path to a MediaItems compteur through GetMediaIdFromPath. It
        /// returns -1 when the procedure raises an error (wrong root, unsupported type, missing
        /// segment), returns nothing, or the connection fails.
        /// </summary>
        public int GetIDFromNameSQL(string fullPath, int type = 1)
        {
            int result = -1;
            SqlConnection connection = null;

            try
            {
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                SqlCommand command = new SqlCommand("GetMediaIdFromPath", connection);
                command.CommandType = CommandType.StoredProcedure;
                // A size of -1 declares NVARCHAR(MAX) to match the procedure's parameter. A null
                // path is sent as an empty string, which the procedure treats as having no root
                // and rejects.
                command.Parameters.Add("@fullPath", SqlDbType.NVarChar, -1).Value = fullPath ?? "";
                // Accepted types are 0, 1, 3 and 5, which select the Designs, Medias, Commands and
                // Databases roots; any other value makes the procedure raise an error, so this
                // returns -1.
                command.Parameters.Add("@type", SqlDbType.Int).Value = type; // Ajouter le paramètre type

                // The PRINT inside the procedure is an info message, not a result set, so the
                // first result value is the MediaId column.
                object resultObj = command.ExecuteScalar();
                if (resultObj != null && resultObj != DBNull.Value)
                {
                    result = Convert.ToInt32(resultObj);
                }

                command.Dispose();
            }
            catch (Exception ex)
            {
                // The path is added to the log message because the procedure's error text names
                // only the failing segment and the parent id.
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

            return result;
        }

        /// <summary>
        /// Brings FindDuplicateMediaItems to version 1.0.3 using the write connection string,
        /// dropping any installed copy whose version text differs.
        /// </summary>
        public void EnsureFindDuplicateMediaItemsProcedureExists()
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                connection.Open();

                // Vérifier si la procédure existe déjà
                bool procExists = DoesProcedureExist(connection, "FindDuplicateMediaItems");
                // Stays empty unless the procedure exists; it is only read inside the branch
                // below.
                string currentVersion = string.Empty;

                if (procExists)
                {
                    // Vérifier la version actuelle
                    currentVersion = GetProcedureVersion(connection, "FindDuplicateMediaItems");

                    // Si la version est différente, supprimer la procédure existante
                    if (currentVersion != "1.0.3")
                    {
                        DropProcedure(connection, "FindDuplicateMediaItems");
                        // Clearing the flag routes the dropped case into the same create branch as
                        // the missing case.
                        procExists = false;
                    }
                }

                // Si la procédure n'existe pas ou a été supprimée, la créer
                if (!procExists)
                {
                    // The success message is logged even when
                    // CreateFindDuplicateMediaItemsProcedure caught and logged its own failure,
                    // because that method does not report back.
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
        /// Creates FindDuplicateMediaItems. The 1.0.3 in its leading comment has to match the value
        /// EnsureFindDuplicateMediaItemsProcedureExists compares against, or the procedure is
        /// dropped and recreated on every check.
        /// </summary>
        private void CreateFindDuplicateMediaItemsProcedure(System.Data.SqlClient.SqlConnection connection)
        {
            // Duplicates are rows sharing both level (parent) and name below a non-root parent;
            // within each group, the row with the lowest compteur is treated as the original.
            // Example: rows 10, 12 and 15 all named a.mp4 under parent 7 make one @FirstItems row
            // (10, 7, a.mp4). That gives GroupsWithDuplicates 1 and TotalDuplicateRecords 2,
            // counting only 12 and 15. The summary is the first result set and always has one row.
            // With @DetailedResults = 1, two more sets follow: the top ten groups and the full
            // list of duplicate rows.
            try
            {
                // Créer une procédure stockée SQL qui détecte les doublons tout en excluant le premier enregistrement de chaque groupe
                string createProcedureQuery = @"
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

                SqlCommand command = new SqlCommand(createProcedureQuery, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateFindDuplicateMediaItemsProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }

        /// <summary>
        /// Returns the duplicate summary counts. Detailed sets are requested when detailedResults
        /// is true, but only the first summary row is read into the result.
        /// </summary>
        public DuplicateItemsResult FindDuplicateItems(bool detailedResults = false)
        {
            DuplicateItemsResult result = new DuplicateItemsResult();
            SqlConnection connection = null;

            try
            {
                // This read connection is opened before the Ensure call, which opens its own write
                // connection and may drop and recreate the procedure before it is run here.
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                // S'assurer que la procédure existe
                EnsureFindDuplicateMediaItemsProcedureExists();

                SqlCommand command = new SqlCommand("FindDuplicateMediaItems", connection);
                command.CommandType = CommandType.StoredProcedure;
                // The bool is sent as 1 or 0 for the BIT parameter.
                command.Parameters.Add("@DetailedResults", SqlDbType.Bit).Value = detailedResults ? 1 : 0;

                // The reader is disposed by the using block before the command and connection are
                // released further down.
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Lire la première série de résultats (toujours présente)
                    if (reader.Read())
                    {
                        // Both columns come from COUNT(*) results, which are never NULL, so
                        // GetInt32 does not meet DBNull here.
                        result.GroupsWithDuplicates = reader.GetInt32(0);
                        result.TotalDuplicateRecords = reader.GetInt32(1);
                    }

                    if (detailedResults)
                    {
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

            // On error the same result object is returned with whatever values it held when the
            // exception was thrown.
            return result;
        }

        // Méthode utilitaire pour obtenir un rapport quotidien sur les doublons
        public string GetDailyDuplicateReport()
        {
            // FindDuplicateItems logs its own database errors instead of throwing, so this catch
            // only sees exceptions raised while building the report text.
            try
            {
                var duplicateResult = FindDuplicateItems(false);

                // The date header uses local time from DateTime.Now.
                string report = string.Format("=== Rapport quotidien des doublons ({0:yyyy-MM-dd}) ===\n", DateTime.Now);
                report += string.Format("Groupes avec doublons: {0}\n", duplicateResult.GroupsWithDuplicates);
                report += string.Format("Total d'enregistrements dupliqués: {0}\n", duplicateResult.TotalDuplicateRecords);

                // Thresholds on the duplicate row count: 0 is clean, 1 to 9 is a warning, and 10
                // or more is serious. For example, 9 gives the warning line and 10 gives the
                // serious one.
                if (duplicateResult.TotalDuplicateRecords == 0)
                {
                    report += "\nStatut: ✅ Aucun doublon détecté";
                }
                else if (duplicateResult.TotalDuplicateRecords < 10)
                {
                    report += "\nStatut: ⚠️ Quelques doublons détectés";
                }
                else
                {
                    report += "\nStatut: ❌ Nombre important de doublons détectés";
                }

                return report;
            }
            catch (Exception ex)
            {
                return string.Format("Erreur lors de la génération du rapport: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Makes sure GetFullScheduleLevelName exists at version 1.1.2, creating it or replacing
        /// any other version. Every error is caught and logged, never thrown.
        /// </summary>
        public void EnsureGetFullScheduleLevelNameProcedureExists()
        {
            SqlConnection connection = null;
            try
            {
                // The version check, drop and create run on the read connection string, unlike the
                // FindDuplicateMediaItems check, which uses the write one.
                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                // Vérifier si la procédure existe déjà
                bool procExists = DoesProcedureExist(connection, "GetFullScheduleLevelName");
                // Stays empty unless the procedure exists; it is only compared inside the branch
                // below.
                string currentVersion = string.Empty;

                if (procExists)
                {
                    // Vérifier la version actuelle
                    currentVersion = GetProcedureVersion(connection, "GetFullScheduleLevelName");

                    // Si la version est différente, supprimer la procédure existante
                    if (currentVersion != "1.1.2")
                    {
                        DropProcedure(connection, "GetFullScheduleLevelName");
                        procExists = false;
                    }
                }

                // Si la procédure n'existe pas ou a été supprimée, la créer
                if (!procExists)
                {
                    // The success line is logged even when creation failed inside
                    // CreateGetFullScheduleLevelNameProcedure, since that method only logs its
                    // errors.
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
        /// Installs version 1.1.2 of GetFullScheduleLevelName. The "-- Version" line inside the
        /// text is what GetProcedureVersion is compared against, so it has to change whenever the
        /// body changes. Failures are only logged.
        /// </summary>
        private void CreateGetFullScheduleLevelNameProcedure(System.Data.SqlClient.SqlConnection connection)
        {
            // The procedure returns an empty FullName when the level does not exist or is itself a
            // root (level = 0). Otherwise it walks up through the parents until it reaches level 0
            // or a missing row, and joins the names from top to bottom with backslashes. Example:
            // 50 (Room A, parent 20), then 20 (Floor 2, parent 5), then 5 (Master Level, parent
            // 0). This gives Master Level\Floor 2\Room A; removing the 13-character prefix Master
            // Level\ leaves Floor 2\Room A. When @UserHeadLevel is non-zero, each ancestor whose
            // masterLevel differs is skipped but still climbed through. The starting level is
            // never filtered, and a NULL masterLevel compares as unknown, so that ancestor is
            // kept.
            try
            {
                // Créer une procédure stockée SQL qui reproduit la logique de GetFullName
                string createProcedureQuery = @"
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

                // Runs as a single batch on the caller's connection; if a procedure of that name
                // is still present, CREATE fails and the error is logged.
                SqlCommand command = new SqlCommand(createProcedureQuery, connection);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (Exception ex)
            {
                error = "CreateGetFullScheduleLevelNameProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }

        /// <summary>
        /// Returns the slash-joined schedule level path without the Master Level prefix, or an
        /// empty string for a missing or root level and on any error. A non-null user narrows the
        /// path to ancestors under that user's head level.
        /// </summary>
        public string GetFullScheduleLevelName(int levelId, TVTUser user = null)
        {
            string result = string.Empty;
            SqlConnection connection = null;
            // The input id is logged before the lookup and the result after it, so each call
            // leaves a matching pair of debug lines.
            AjouteDebugSQL("GetFullScheduleLevelName levelId=" + levelId);
            try
            {
                // S'assurer que la procédure stockée existe
                EnsureGetFullScheduleLevelNameProcedureExists();

                connection = new SqlConnection(myConnectionStringRead);
                connection.Open();

                SqlCommand command = new SqlCommand("GetFullScheduleLevelName", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@LevelId", SqlDbType.Int).Value = levelId;

                // Ajouter le paramètre UserHeadLevel s'il est fourni
                if (user != null)
                {
                    command.Parameters.Add("@UserHeadLevel", SqlDbType.Int).Value = user.headLevel;
                }

                // The single FullName column is read as a scalar; the early-exit branches of the
                // procedure also return an empty FullName row.
                object resultObj = command.ExecuteScalar();
                if (resultObj != null && resultObj != DBNull.Value)
                {
                    result = resultObj.ToString();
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

            // Retirer le préfixe Master Level si présent pour correspondre au comportement original
            if (result != null && result != "")
            {
                // Repeats the procedure's strip on the client side: Master Level\ is 13
                // characters, so Substring(13) keeps what follows it. After the procedure has
                // already stripped one prefix, this only changes results that still begin with
                // that text.
                if (result.StartsWith("Master Level\\"))
                {
                    result = result.Substring(13);
                }

            }
            AjouteDebugSQL("GetFullScheduleLevelName res=" + result);
            return result;
        }

    }
}
