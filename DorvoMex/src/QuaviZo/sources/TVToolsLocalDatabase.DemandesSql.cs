/*
 * Stores technician records and queries demand records in SQL Server through ADO.NET, opening a
 * new connection on each call and closing it in a finally block. The insert uses
 * myConnectionString and reads the new identity back into compteur.
 * updateOrCreateEveryWhereTechnicienSQL then uses compteur to choose between insert and update.
 * The read uses myConnectionStringRead and first counts the matching rows. It then builds one
 * SELECT from a WHERE clause chosen by mode, an optional JSON filter, a whitelisted sort column
 * and optional OFFSET/FETCH paging. Rows are mapped to objects by column position, and exceptions
 * are logged through AjouteDebugSQL and swallowed rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts the technician as a new EveryWhereTechniciens row and returns the same instance
        /// with compteur set to the generated identity. On any exception it stores the message in
        /// error, logs it and returns null, so callers must test for null rather than catch.
        /// </summary>
        public EveryWhereTechnicien EveryWhereTechnicienAddSQL(EveryWhereTechnicien technicien)
        {

            // Declared outside the try so the finally block can close and dispose whatever
            // connection was created, even when the constructor or Open throws.
            SqlConnection cn = null;

            try
            {
                cn = new SqlConnection(myConnectionString);
                if (cn != null)
                {
                    cn.Open();

                    string query = "INSERT INTO EveryWhereTechniciens(TechnicienId, TechnicienFullName, userLevelId, userLevelName, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, StartDate, EndDate, Extra) " +
                    "VALUES (@TechnicienId,@TechnicienFullName,@userLevelId,@userLevelName,@Created,@CreatedId,@CreatedName,@LastUpdated,@LastUpdatedId,@LastUpdatedName,@StartDate,@EndDate,@Extra);";

                    SqlCommand cmd = new SqlCommand(query);

                    cmd.Parameters.Add("@TechnicienId", SqlDbType.Int).Value = technicien.TechnicienId;
                    // Size -1 maps to nvarchar(max). Null strings are stored as empty strings
                    // rather than DBNull, and every text parameter here follows the same rule.
                    cmd.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, -1).Value = technicien.TechnicienFullName ?? "";
                    cmd.Parameters.Add("@userLevelId", SqlDbType.Int).Value = technicien.userLevelId;
                    cmd.Parameters.Add("@userLevelName", SqlDbType.NVarChar, -1).Value = technicien.userLevelName ?? "";
                    // SqlDbType.DateTime only accepts dates from 1753 onward. A default DateTime
                    // (year 1) in any of the four date fields makes the insert throw, which ends
                    // in the catch and a null result.
                    cmd.Parameters.Add("@Created", SqlDbType.DateTime).Value = technicien.Created;
                    cmd.Parameters.Add("@CreatedId", SqlDbType.Int).Value = technicien.CreatedId;
                    cmd.Parameters.Add("@CreatedName", SqlDbType.NVarChar, -1).Value = technicien.CreatedName ?? "";
                    cmd.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    cmd.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = technicien.LastUpdatedId;
                    cmd.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, -1).Value = technicien.LastUpdatedName ?? "";

                    cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    cmd.Parameters.Add("@Extra", SqlDbType.NVarChar, -1).Value = technicien.Extra ?? "";

                    cmd.Connection = cn;
                    cmd.ExecuteNonQuery();

                    // Reuses the same command, and so the same open connection, so @@Identity
                    // returns the identity from the INSERT just run in this session. The insert
                    // parameters stay attached, but this text does not reference them.
                    query = "Select @@Identity";
                    cmd.CommandText = query;
                    // The identity comes back as a numeric (decimal) value, hence Convert.ToInt32
                    // rather than a cast.
                    technicien.compteur = System.Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();

                    return technicien;

                }
            }
            catch (Exception e)
            {
                // Kept in the class-level error field so a caller can read why null came back.
                error = e.Message;

                AjouteDebugSQL("EveryWhereTechnicienAddSQL exception: " + error);

            }
            finally
            {
                if (cn != null)
                {
                    // Close only runs when Open succeeded; Dispose runs in both cases.
                    if (cn.State == ConnectionState.Open)
                        cn.Close();
                    cn.Dispose();
                }
            }

            return null;

        }

        public EveryWhereTechnicien updateOrCreateEveryWhereTechnicienSQL(EveryWhereTechnicien technicien)
        {
            // A compteur of 0 marks a technician that was never stored, because only the insert
            // path fills compteur from the identity. Any other value is treated as an existing row
            // and passed to the update method.
            if (technicien.compteur != 0)
            {
                return EveryWhereTechnicienUpdateSQL(technicien);
            }
            else
            {
                return EveryWhereTechnicienAddSQL(technicien);
            }
        }

        /// <summary>
        /// Returns the demands plus, in totalCount, the number of rows matching the filter before
        /// paging. mode sets the base filter: 1 and 3 read one demand by compteur, 2 reads
        /// top-level demands created by id, 4 reads by demandId, and any other value reads all
        /// top-level demands. On failure the list built so far is returned, possibly empty, and
        /// totalCount keeps whatever was already assigned.
        /// </summary>
        public List<TVToolsDemande> getTVToolsDemandeSQL(int id, out int totalCount, string filter = "", int mode = 0, bool closed = true, int pageSize = 0, int pageNumber = 0, bool skipContent = false, string sortField = "", string sortDirection = "", string filterExpression = "")
        {
            totalCount = 0;

            List<TVToolsDemande> list = new List<TVToolsDemande>();

            SqlConnection cn = null;
            try
            {
                cn = new SqlConnection(myConnectionStringRead);
                if (cn != null)
                {
                    cn.Open();

                    string whereClause = "";
                    bool addIdParam = false;

                    // Only modes 1 to 4 bind @id; in the default branch the id argument is
                    // ignored.
                    switch (mode)
                    {
                        case 1:
                            whereClause = "WHERE Demandes.compteur=@id";
                            addIdParam = true;
                            break;
                        case 2:
                            // In mode 2, closed=false adds no status condition, so closed demands
                            // are included; closed=true excludes Status 3.
                            if (!closed)
                                whereClause = "WHERE Demandes.CreatedId=@id AND Demandes.demandParentId=0";
                            else
                                whereClause = "WHERE Demandes.CreatedId=@id AND Demandes.Status<>3 AND Demandes.demandParentId=0";
                            addIdParam = true;
                            break;
                        case 3:
                            whereClause = "WHERE Demandes.compteur=@id";
                            addIdParam = true;
                            break;
                        case 4:
                            whereClause = "WHERE Demandes.demandId=@id";
                            addIdParam = true;
                            break;
                        // Modes 0, 5 and any unknown value land here; of these, only mode 0 later
                        // gets the automatic Status<>3 condition.
                        default:
                            whereClause = "WHERE Demandes.demandParentId = 0";
                            break;
                    }

                    // Créer un SqlCommand pour gérer les paramètres de manière sécurisée
                    SqlCommand filterCmd = new SqlCommand();
                    // This command holds the parameters for the filter conversion and later runs
                    // the COUNT, so both see the same parameter set.
                    filterCmd.Connection = cn;

                    if (addIdParam)
                    {
                        filterCmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }

                    // Decides below whether mode 0 still applies its automatic exclusion of closed
                    // demands.
                    bool filterIncludesStatus = false;

                    // SUPPORT DES NOUVEAUX FILTRES ADVANCED SEARCH
                    if (!string.IsNullOrEmpty(filterExpression) &&
                        mode != 1 && mode != 3 && mode != 4) // Pas pour les modes de lecture de demande unique
                    {
                        // A malformed expression is logged and ignored, and the query runs with
                        // the base WHERE clause only. If DetectStatusFilter already returned true
                        // before a later step threw, the mode 0 closed-status exclusion is still
                        // skipped.
                        try
                        {
                            // DevExtreme envoie le format de filtrage, pas les valeurs directes
                            // Ex: [["Status", "=", 1], "and", ["Priority", "=", 2]]
                            dynamic parsedFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(filterExpression);

                            filterIncludesStatus = DetectStatusFilter(parsedFilter);

                            // Convertir les filtres DevExtreme en clause WHERE SQL

                            string whereFilter = ConvertFilterToSql(parsedFilter, filterCmd);
                            // ConvertFilterToSql is given filterCmd, so any parameters it adds go
                            // with the condition text. An empty result leaves the WHERE clause
                            // unchanged.
                            if (!string.IsNullOrEmpty(whereFilter))
                            {
                                whereClause += " AND " + whereFilter;
                            }

                        }
                        catch (Exception jsonEx)
                        {
                            AjouteDebugSQL("Erreur lors du parsing des filtres: " + jsonEx.Message);
                            AjouteDebugSQL("StackTrace: " + jsonEx.StackTrace);
                        }
                    }

                    // Supprimer la logique de filtrage automatique des demandes fermées si un filtre de statut est appliqué
                    if (mode == 0 && !filterIncludesStatus && closed)
                    {
                        // Example: mode 0, closed=true and filter ["Priority","=",2] produce the
                        // base clause, then the priority condition, then "AND Demandes.Status<>3".
                        // With a Status filter this last part is left out, so the requested status
                        // is not overridden.
                        whereClause += " AND Demandes.Status<>3";
                    }

                    // COUNT
                    if (mode == 1 || mode == 3 || mode == 4 || mode == 5)
                    {
                        // Both branches build the same COUNT over the full WHERE clause with no
                        // ORDER BY or paging, so totalCount is the unpaged total a pager needs.
                        string countQuery = string.Format("SELECT COUNT(*) FROM Demandes {0}", whereClause);

                        filterCmd.CommandText = countQuery;
                        // COUNT(*) returns int in SQL Server, so a direct cast is valid.
                        totalCount = (Int32)filterCmd.ExecuteScalar();
                    }
                    else
                    {
                        string countQuery = string.Format("SELECT COUNT(*) FROM Demandes {0}", whereClause);

                        filterCmd.CommandText = countQuery;
                        totalCount = (Int32)filterCmd.ExecuteScalar();
                    }

                    // MODIFICATION 2: Utiliser des colonnes spécifiques au lieu de "*" si skipContent = true
                    string selectColumns = skipContent ?
                        "compteur, userLevelId, demandParentId, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, Status, AssigneeId, AssigneeName, Priority, AuthorId, AuthorName, Title, Extra, StoreName, CategoryId, CategoryName, TicketID" :
                        "*";

                    // Every path below sets an ORDER BY, which SQL Server requires before an
                    // OFFSET/FETCH clause.
                    string orderClause = "";

                    if (mode == 4)
                    {
                        orderClause = "ORDER BY Demandes.Created DESC";
                    }
                    else
                    {
                        // LOGIQUE DE TRI
                        orderClause = "ORDER BY Demandes.Created DESC"; // par défaut
                        // Modes 1 and 3 ignore caller sorting. The column name is placed into the
                        // SQL text, so it is only used when IsValidColumnName accepts it;
                        // otherwise the Created DESC default stays.
                        if (!string.IsNullOrEmpty(sortField) && mode != 1 && mode != 3)
                        {
                            if (IsValidColumnName(sortField))
                            {
                                // Any direction other than "desc" (in any case) becomes ASC, so
                                // only the two fixed keywords can reach the query.
                                string validDirection = sortDirection.ToLower() == "desc" ? "DESC" : "ASC";
                                orderClause = string.Format("ORDER BY Demandes.{0} {1}", sortField, validDirection);
                            }
                        }
                    }

                    string limitClause = "";
                    bool usePagination = false;
                    int offset = 0;

                    // pageNumber is 1-based: pageSize 20 and pageNumber 3 give offset 40 and
                    // return rows 41 to 60. Modes 1, 3 and 5 are never paged, and a zero or
                    // negative value in either argument returns all matching rows.
                    if (pageSize > 0 && pageNumber > 0 && mode != 1 && mode != 3 && mode != 5)
                    {
                        offset = (pageNumber - 1) * pageSize;
                        limitClause = " OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";
                        usePagination = true;
                    }

                    // Example for mode 4 with paging: "SELECT * FROM Demandes WHERE
                    // Demandes.demandId=@id ORDER BY Demandes.Created DESC  OFFSET @offset ROWS
                    // FETCH NEXT @pageSize ROWS ONLY".
                    string query = string.Format("SELECT {0} FROM Demandes {1} {2} {3}", selectColumns, whereClause, orderClause, limitClause);

                    SqlCommand cmd = new SqlCommand(query, cn);

                    // Copier les paramètres de filtre vers la commande principale
                    foreach (SqlParameter param in filterCmd.Parameters)
                    {
                        // A SqlParameter cannot belong to two commands' collections at once, so
                        // each filter parameter is recreated from its name and value. The explicit
                        // SqlDbType set on filterCmd is not copied; AddWithValue infers the type
                        // from each value.
                        cmd.Parameters.AddWithValue(param.ParameterName, param.Value);
                    }

                    if (usePagination)
                    {
                        cmd.Parameters.Add("@offset", SqlDbType.Int).Value = offset;
                        cmd.Parameters.Add("@pageSize", SqlDbType.Int).Value = pageSize;
                    }


                    // Columns are read by ordinal, not by name. With "*" this assumes the table's
                    // column order matches indexes 0 to 21, with ContentForFrontEnd at 16. With
                    // skipContent, the explicit list omits that column and puts Extra at 16.
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {

                            TVToolsDemande demande = new TVToolsDemande();

                            if (!dr.IsDBNull(0)) demande.compteur = dr.GetInt32(0);
                            if (!dr.IsDBNull(1)) demande.userLevelId = dr.GetInt32(1);
                            if (!dr.IsDBNull(2)) demande.demandParentId = dr.GetInt32(2);
                            if (!dr.IsDBNull(3)) demande.Created = dr.GetDateTime(3);
                            if (!dr.IsDBNull(4)) demande.CreatedId = dr.GetInt32(4);
                            if (!dr.IsDBNull(5)) demande.CreatedName = dr.GetString(5);
                            if (!dr.IsDBNull(6)) demande.LastUpdated = dr.GetDateTime(6);
                            if (!dr.IsDBNull(7)) demande.LastUpdatedId = dr.GetInt32(7);
                            if (!dr.IsDBNull(8)) demande.LastUpdatedName = dr.GetString(8);
                            if (!dr.IsDBNull(9)) demande.Status = dr.GetInt32(9);
                            if (!dr.IsDBNull(10)) demande.AssigneeId = dr.GetInt32(10);
                            if (!dr.IsDBNull(11)) demande.AssigneeName = dr.GetString(11);
                            if (!dr.IsDBNull(12)) demande.Priority = dr.GetInt32(12);
                            if (!dr.IsDBNull(13)) demande.AuthorId = dr.GetInt32(13);
                            if (!dr.IsDBNull(14)) demande.AuthorName = dr.GetString(14);
                            if (!dr.IsDBNull(15)) demande.Title = dr.GetString(15);

                            // MODIFICATION 3: Gérer le contenu conditionnellement
                            int offsetIndex = 0;
                            // offsetIndex moves the later reads back by one when no content column
                            // is present. Example: with skipContent the reader has 21 fields, so
                            // Extra is read at 17-1=16 and TicketID at 21-1=20. Every FieldCount
                            // check passes because 20 < 21.
                            if (!skipContent && dr.FieldCount > 16)
                            {
                                if (!dr.IsDBNull(16)) demande.ContentForFrontEnd = dr.GetString(16);
                            }
                            else
                            {
                                // Also reached when skipContent is false but the row has 16 or
                                // fewer fields.
                                demande.ContentForFrontEnd = null; // Pas de contenu à charger
                                offsetIndex = -1; // Ajuster les index suivants
                            }

                            // Ajustement des index pour les autres colonnes
                            if (dr.FieldCount > 17 + offsetIndex && !dr.IsDBNull(17 + offsetIndex)) demande.Extra = dr.GetString(17 + offsetIndex);
                            if (dr.FieldCount > 18 + offsetIndex && !dr.IsDBNull(18 + offsetIndex)) demande.StoreName = dr.GetString(18 + offsetIndex);
                            if (dr.FieldCount > 19 + offsetIndex && !dr.IsDBNull(19 + offsetIndex)) demande.CategoryId = dr.GetInt32(19 + offsetIndex);
                            if (dr.FieldCount > 20 + offsetIndex && !dr.IsDBNull(20 + offsetIndex)) demande.CategoryName = dr.GetString(20 + offsetIndex);
                            if (dr.FieldCount > 21 + offsetIndex && !dr.IsDBNull(21 + offsetIndex)) demande.TicketID = dr.GetInt32(21 + offsetIndex);

                            list.Add(demande);
                        }
                    }

                    // Charger les enfants seulement si nécessaire (modes spécifiques)
                    if (mode == 1 && list.Count > 0)
                    {
                        // Mode 1 only: when the requested demand was found, rows whose
                        // demandParentId equals id are appended after it in the same list, newest
                        // first. These rows are not counted in totalCount.
                        string childQuery = string.Format("SELECT {0} FROM Demandes WHERE Demandes.demandParentId=@parentId ORDER BY Demandes.Created DESC", selectColumns);
                        SqlCommand childCmd = new SqlCommand(childQuery, cn);
                        childCmd.Parameters.Add("@parentId", SqlDbType.Int).Value = id;

                        // The first reader has already been disposed by its using block. This
                        // matters because one connection carries only one open reader unless
                        // multiple active result sets are enabled.
                        using (SqlDataReader childDr = childCmd.ExecuteReader())
                        {
                            while (childDr.Read())
                            {
                                TVToolsDemande demande = new TVToolsDemande();

                                if (!childDr.IsDBNull(0)) demande.compteur = childDr.GetInt32(0);
                                if (!childDr.IsDBNull(1)) demande.userLevelId = childDr.GetInt32(1);
                                if (!childDr.IsDBNull(2)) demande.demandParentId = childDr.GetInt32(2);
                                if (!childDr.IsDBNull(3)) demande.Created = childDr.GetDateTime(3);
                                if (!childDr.IsDBNull(4)) demande.CreatedId = childDr.GetInt32(4);
                                if (!childDr.IsDBNull(5)) demande.CreatedName = childDr.GetString(5);
                                if (!childDr.IsDBNull(6)) demande.LastUpdated = childDr.GetDateTime(6);
                                if (!childDr.IsDBNull(7)) demande.LastUpdatedId = childDr.GetInt32(7);
                                if (!childDr.IsDBNull(8)) demande.LastUpdatedName = childDr.GetString(8);
                                if (!childDr.IsDBNull(9)) demande.Status = childDr.GetInt32(9);
                                if (!childDr.IsDBNull(10)) demande.AssigneeId = childDr.GetInt32(10);
                                if (!childDr.IsDBNull(11)) demande.AssigneeName = childDr.GetString(11);
                                if (!childDr.IsDBNull(12)) demande.Priority = childDr.GetInt32(12);
                                if (!childDr.IsDBNull(13)) demande.AuthorId = childDr.GetInt32(13);
                                if (!childDr.IsDBNull(14)) demande.AuthorName = childDr.GetString(14);
                                if (!childDr.IsDBNull(15)) demande.Title = childDr.GetString(15);

                                // MODIFICATION 4: Même logique pour les demandes enfants
                                int offsetIndex = 0;
                                if (!skipContent && childDr.FieldCount > 16)
                                {
                                    if (!childDr.IsDBNull(16)) demande.ContentForFrontEnd = childDr.GetString(16);
                                }
                                else
                                {
                                    demande.ContentForFrontEnd = null;
                                    offsetIndex = -1;
                                }

                                // Child rows get the first 16 fields, the content and Extra only.
                                // StoreName, CategoryId, CategoryName and TicketID keep their
                                // TVToolsDemande defaults.
                                if (childDr.FieldCount > 17 + offsetIndex && !childDr.IsDBNull(17 + offsetIndex)) demande.Extra = childDr.GetString(17 + offsetIndex);

                                list.Add(demande);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged here, so the caller cannot tell a failed query from an
                // empty result except through the log.
                AjouteDebugSQL("getTVToolsDemandeSQL exception:" + e.Message);
            }
            finally
            {
                if (cn != null)
                {
                    if (cn.State == ConnectionState.Open)
                        cn.Close();
                    cn.Dispose();
                }
            }
            return list;
        }

        /// <summary>
        /// Détecter si le filtre contient un filtre sur le statut.
        /// </summary>
        private bool DetectStatusFilter(dynamic filterObj)
        {
            // Walks a DevExtreme-style filter parsed by Json.NET, where arrays arrive as IList
            // instances. Returns true when any inspected condition names Status; any other shape,
            // and any exception, yields false.
            try
            {
                // Si le filtre est null ou vide, retourner false
                if (filterObj == null)
                    return false;

                // Si c'est une liste de filtres
                if (filterObj is System.Collections.IList)
                {
                    // Example: [["Priority","=",2],"and",["Status","=",1]] has three items, but
                    // its first item is an array. It therefore falls to the compound check, which
                    // recurses into items 0 and 2 and finds Status in the second.
                    System.Collections.IList filterList = filterObj as System.Collections.IList;

                    // Tester si c'est un filtre simple sur Status, spécifiquement pour le format [["Status", "=", 2]]
                    if (filterList.Count == 3 &&
                        filterList[0] != null &&
                        string.Equals(filterList[0].ToString(), "Status", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the field name is compared, and without regard to case, so
                        // ["status","<>",3] also counts; the operator and value are not checked.
                        AjouteDebugSQL(string.Format("Filtre simple sur Status détecté: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(filterObj)));
                        return true;
                    }

                    // Vérifier si c'est un format d'array de filtres (condition simple ou composée)
                    if (filterList.Count >= 2)
                    {
                        // Obtenir le premier élément qui pourrait être le champ ou un opérateur logique ("and"/"or")
                        string firstElem = filterList[0]?.ToString()?.ToLowerInvariant();

                        // Si c'est un opérateur logique, analyser tous les éléments
                        if (firstElem == "and" || firstElem == "or")
                        {
                            // Vérifier chaque élément du tableau (après le premier "and"/"or")
                            for (int i = 1; i < filterList.Count; i++)
                            {
                                // Si l'un des éléments contient un filtre sur Status, retourner true
                                if (DetectStatusFilter(filterList[i]))
                                    return true;
                            }
                        }

                        // Si c'est une simple condition composée du format ["champ", "opérateur", valeur]
                        if (filterList.Count == 3 &&
                            (filterList[1]?.ToString()?.ToLowerInvariant() == "and" || filterList[1]?.ToString()?.ToLowerInvariant() == "or"))
                        {
                            // Vérifier la première partie de la condition (champ)
                            return DetectStatusFilter(filterList[0]) || DetectStatusFilter(filterList[2]);
                        }
                    }
                }

                // Reached when nothing matched. This includes negations such as ["!", c] and
                // chains longer than three items that begin with a condition, such as
                // [c1,"and",c2,"and",c3], which neither recursive branch inspects.
                return false;
            }
            catch (Exception ex)
            {
                // Treated as having no status filter, so mode 0 keeps hiding closed demands.
                AjouteDebugSQL("Erreur dans DetectStatusFilter: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Vérifie si un nom de colonne est valide pour le tri (protection contre injection SQL)
        /// </summary>
        private bool IsValidColumnName(string columnName)
        {
            // Liste blanche des colonnes autorisées pour le tri
            string[] validColumns = {
                "compteur", "userLevelId", "demandParentId", "Created", "CreatedId", "CreatedName",
                "LastUpdated", "LastUpdatedId", "LastUpdatedName", "Status", "AssigneeId",
                "AssigneeName", "Priority", "AuthorId", "AuthorName", "Title", "Extra",
                "StoreName", "CategoryId", "CategoryName", "TicketID"
            };

            // Array Contains uses the default case-sensitive string comparison, so "status" is
            // rejected and the Created DESC default order is kept. The names match the explicit
            // column list used when skipContent is set.
            return validColumns.Contains(columnName);
        }

    }
}
