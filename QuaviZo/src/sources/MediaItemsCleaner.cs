/*
 * Finds duplicate top-level rows in the MediaItems table, then builds or runs a SQL script that
 * merges them. FindDuplicateRoots reads the level-0 rows for each type from 0 to 5, sorted by
 * compteur. It keeps the first row and loads the children of each later row, meaning the rows
 * whose level equals that row's compteur. GenerateCleanupScript turns the result into statements
 * that move those children onto the kept row and then delete the extra roots, all in one
 * transaction. ExecuteCleanup runs that script, and every new search clears the shared log first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace QuaviZo.sources
{
    public class MediaItemsCleaner
    {
        /// <summary>
        /// Each query and the final script run open their own connection from this string, so no
        /// connection is held between calls.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// FindDuplicateRoots clears and refills this log, and ExecuteCleanup appends the outcome
        /// to it. GetLog returns its text.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();

        public MediaItemsCleaner(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Returns an entry only for each type that has two or more level-0 rows. The entry holds
        /// every row after the first, each with its Children filled in. For example, type 2 roots
        /// with ids 5, 17 and 40 give the entry 2 -&gt; [17, 40].
        /// </summary>
        public Dictionary<int, List<MediaItemInfo>> FindDuplicateRoots()
        {
            _log.Clear();
            _log.AppendLine("=== Recherche des racines dupliquées dans MediaItems ===");

            var duplicates = new Dictionary<int, List<MediaItemInfo>>();
            // Only these six type values are scanned, so roots of any other type are never
            // checked.
            var types = new[] { 0, 1, 2, 3, 4, 5 };

            foreach (int type in types)
            {
                _log.AppendLine($"\r\n--- Analyse du type {type} ---");
                var roots = GetRootsByType(type);
                if (roots.Count <= 1) 
                {
                    _log.AppendLine($"Aucune racine dupliquée trouvée pour le type {type}");
                    continue;
                }

                // Roots arrive sorted by ascending compteur, so the kept root is the lowest id.
                // This matches the TOP 1 query in GetLegitimateRootId.
                var legitimateRoot = roots[0]; // La première racine est considérée comme légitime
                _log.AppendLine($"Racine légitime: {legitimateRoot}");

                var duplicatedRoots = new List<MediaItemInfo>();
                for (int i = 1; i < roots.Count; i++)
                {
                    duplicatedRoots.Add(roots[i]);
                    _log.AppendLine($"Racine dupliquée: {roots[i]}");
                    
                    // Only the duplicate roots get their Children loaded, and the kept root's list
                    // is left as it is.
                    var children = GetChildrenForRoot(roots[i].Compteur);
                    roots[i].Children = children;
                    _log.AppendLine($"  -> {children.Count} enfants trouvés");
                    foreach (var child in children)
                    {
                        _log.AppendLine($"    * {child}");
                    }
                }

                // This is always true at this point because roots.Count is at least 2.
                if (duplicatedRoots.Count > 0)
                {
                    duplicates.Add(type, duplicatedRoots);
                }
            }

            return duplicates;
        }

        private List<MediaItemInfo> GetRootsByType(int rootType)
        {
            var roots = new List<MediaItemInfo>();

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // A root is a row of the given type whose level is 0. The ascending compteur order
                // is what makes index 0 the kept root.
                var sql = @"
                SELECT compteur, type, level, name, title, dirType
                FROM MediaItems
                WHERE type = @RootType AND level = 0
                ORDER BY compteur ASC";

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@RootType", rootType);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL name or title stays null, and a NULL dirType becomes 0. The
                            // compteur, type and level columns are read as non-null integers.
                            roots.Add(new MediaItemInfo
                            {
                                Compteur = reader.GetInt32(0),
                                Type = reader.GetInt32(1),
                                Level = reader.GetInt32(2),
                                Name = reader.IsDBNull(3) ? null : reader.GetString(3),
                                Title = reader.IsDBNull(4) ? null : reader.GetString(4),
                                DirType = reader.IsDBNull(5) ? 0 : reader.GetInt32(5)
                            });
                        }
                    }
                }
            }

            return roots;
        }

        /// <summary>
        /// Reads one level only: the rows whose level equals rootId, whatever their type. Their own
        /// Children are not loaded here.
        /// </summary>
        private List<MediaItemInfo> GetChildrenForRoot(int rootId)
        {
            var children = new List<MediaItemInfo>();

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                var sql = @"
                SELECT compteur, type, level, name, title, dirType
                FROM MediaItems
                WHERE level = @RootId
                ORDER BY compteur ASC";

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@RootId", rootId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            children.Add(new MediaItemInfo
                            {
                                Compteur = reader.GetInt32(0),
                                Type = reader.GetInt32(1),
                                Level = reader.GetInt32(2),
                                Name = reader.IsDBNull(3) ? null : reader.GetString(3),
                                Title = reader.IsDBNull(4) ? null : reader.GetString(4),
                                DirType = reader.IsDBNull(5) ? 0 : reader.GetInt32(5)
                            });
                        }
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Reads the duplicates again from the database, which also resets the log. For each
        /// duplicate root, the UPDATE moving its children comes before the DELETE, so no child is
        /// left pointing at a removed id.
        /// </summary>
        public string GenerateCleanupScript()
        {
            var duplicates = FindDuplicateRoots();
            var script = new StringBuilder();

            script.AppendLine("-- Script de nettoyage des racines dupliquées");
            script.AppendLine("-- ATTENTION: Sauvegardez votre base de données avant d'exécuter ce script");
            // With XACT_ABORT ON, a runtime error in any statement rolls back the whole
            // transaction, so the script applies fully or not at all.
            script.AppendLine("SET XACT_ABORT ON;");
            script.AppendLine("BEGIN TRANSACTION;");
            script.AppendLine();

            foreach (var type in duplicates.Keys)
            {
                script.AppendLine($"-- Traitement des racines dupliquées de type {type}");
                // This id is queried again rather than taken from roots[0], and it is -1 when the
                // type has no level-0 row.
                var legitimateRootId = GetLegitimateRootId(type);
                script.AppendLine($"-- Racine légitime pour type {type}: ID={legitimateRootId}");

                foreach (var root in duplicates[type])
                {
                    script.AppendLine($"-- Traitement de la racine dupliquée: {root}");
                    script.AppendLine($"-- Cette racine a {root.Children.Count} enfants");
                    
                    if (root.Children.Count > 0)
                    {
                        // The id list appears only in a SQL comment. The UPDATE itself matches on
                        // level when it runs.
                        var childIds = string.Join(", ", GetAllChildIds(root.Children));
                        script.AppendLine($"-- Mise à jour des enfants: {childIds}");
                        script.AppendLine("UPDATE MediaItems");
                        script.AppendLine($"SET level = {legitimateRootId}");
                        script.AppendLine($"WHERE level = {root.Compteur};");
                        script.AppendLine();
                    }

                    script.AppendLine($"-- Suppression de la racine dupliquée");
                    script.AppendLine($"DELETE FROM MediaItems WHERE compteur = {root.Compteur};");
                    script.AppendLine();
                }
            }

            script.AppendLine("-- Fin du nettoyage");
            // The trailing comment tells anyone running the script by hand to swap COMMIT for
            // ROLLBACK to test it without keeping the changes.
            script.AppendLine("COMMIT;");
            script.AppendLine("-- Pour annuler les changements, utilisez ROLLBACK à la place de COMMIT");

            return script.ToString();
        }

        /// <summary>
        /// Returns the lowest compteur among the type's level-0 rows, or -1 when the query gives no
        /// row or NULL.
        /// </summary>
        private int GetLegitimateRootId(int rootType)
        {
            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                var sql = @"
                SELECT TOP 1 compteur
                FROM MediaItems
                WHERE type = @RootType AND level = 0
                ORDER BY compteur ASC";

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@RootType", rootType);
                    var result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        return Convert.ToInt32(result);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Flattens the tree depth-first, writing each id before the ids of its own Children. For
        /// example, child 20 (which has child 21) and child 22 give 20, 21, 22.
        /// </summary>
        private List<int> GetAllChildIds(List<MediaItemInfo> children)
        {
            var childIds = new List<int>();
            foreach (var child in children)
            {
                childIds.Add(child.Compteur);
                childIds.AddRange(GetAllChildIds(child.Children));
            }
            return childIds;
        }

        public string GetLog()
        {
            return _log.ToString();
        }

        /// <summary>
        /// Regenerates the script from the current data and sends it as one batch, so the script's
        /// own transaction spans every update and delete. It returns true when no exception is
        /// raised; otherwise it logs the message and returns false.
        /// </summary>
        public bool ExecuteCleanup()
        {
            string script = GenerateCleanupScript();
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqlCommand(script, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                _log.AppendLine("Nettoyage exécuté avec succès!");
                return true;
            }
            catch (Exception ex)
            {
                _log.AppendLine($"Erreur lors de l'exécution du nettoyage: {ex.Message}");
                return false;
            }
        }
    }
}
