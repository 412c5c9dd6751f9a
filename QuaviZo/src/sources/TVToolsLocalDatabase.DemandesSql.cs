/*
 * Reads and writes SQL Server rows for technicians in EveryWhereTechniciens and for requests in
 * Demandes. Each call opens its own SqlConnection and closes and disposes it in a finally block,
 * with writes using myConnectionString and reads using myConnectionStringRead. The upsert helper
 * picks insert or update by whether compteur is zero, and the insert writes the new identity back
 * into compteur. The request reader builds a WHERE clause from a mode number, widens it with an
 * optional JSON filter whose status check comes from DetectStatusFilter, counts the matches, then
 * sorts through the IsValidColumnName whitelist, pages and maps each row by column position.
 * Failures are logged through AjouteDebugSQL rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // ------------------------------------------ EVERYWHERE TECHNICIEN -----------------
        public EveryWhereTechnicien EveryWhereTechnicienAddSQL(EveryWhereTechnicien technicien)
        {
            // Inserts the technician, then reads the identity the insert produced into compteur
            // and returns the same object. On any exception the message is kept, logged, and null
            // is returned, so callers must treat null as failure.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsertQuery = "INSERT INTO EveryWhereTechniciens(TechnicienId, TechnicienFullName, userLevelId, userLevelName, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, StartDate, EndDate, Extra) VALUES (@TechnicienId,@TechnicienFullName,@userLevelId,@userLevelName,@Created,@CreatedId,@CreatedName,@LastUpdated,@LastUpdatedId,@LastUpdatedName,@StartDate,@EndDate,@Extra);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@TechnicienId", SqlDbType.Int).Value = technicien.TechnicienId;
                    // Null strings are stored as empty strings, so a row read back cannot tell an
                    // unset name from an empty one; ints and dates are sent unchanged.
                    myCommand.Parameters.Add("@TechnicienFullName", SqlDbType.NVarChar, -1).Value = technicien.TechnicienFullName ?? "";
                    myCommand.Parameters.Add("@userLevelId", SqlDbType.Int).Value = technicien.userLevelId;
                    myCommand.Parameters.Add("@userLevelName", SqlDbType.NVarChar, -1).Value = technicien.userLevelName ?? "";
                    myCommand.Parameters.Add("@Created", SqlDbType.DateTime).Value = technicien.Created;
                    myCommand.Parameters.Add("@CreatedId", SqlDbType.Int).Value = technicien.CreatedId;
                    myCommand.Parameters.Add("@CreatedName", SqlDbType.NVarChar, -1).Value = technicien.CreatedName ?? "";
                    myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = technicien.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = technicien.LastUpdatedId;
                    myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, -1).Value = technicien.LastUpdatedName ?? "";
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = technicien.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = technicien.EndDate;
                    myCommand.Parameters.Add("@Extra", SqlDbType.NVarChar, -1).Value = technicien.Extra ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity holds the last identity generated on this session, so it must run
                    // on the same open connection right after the insert; the insert's parameters
                    // stay attached but this query does not use them.
                    myInsertQuery = "Select @@Identity";
                    myCommand.CommandText = myInsertQuery;
                    // @@Identity comes back as a decimal, which Convert.ToInt32 narrows; a
                    // non-zero compteur is what later sends this record down the update path of
                    // updateOrCreateEveryWhereTechnicienSQL.
                    technicien.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                    return technicien;
                }
            }
            catch (Exception ex)
            {
                // error lives on the instance, so the message stays readable after the call
                // returns null.
                error = ex.Message;
                AjouteDebugSQL("EveryWhereTechnicienAddSQL exception: " + error);
            }
            finally
            {
                // Runs after the early return as well as after an exception, so the connection is
                // released on every path.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Reached only when an exception was caught above.
            return null;
        }

        /// <summary>
        /// A compteur of 0 means the record has no row yet and is inserted; any other value,
        /// including a negative one, goes to the update. Whatever the chosen call returns is passed
        /// through, including null from a failed insert.
        /// </summary>
        public EveryWhereTechnicien updateOrCreateEveryWhereTechnicienSQL(EveryWhereTechnicien technicien)
        {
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
        /// Returns requests from Demandes, and through totalCount the number of rows matching the
        /// WHERE clause before paging. mode picks the base condition: 1 and 3 find one request by
        /// compteur, 2 lists top-level requests created by id, 4 finds by demandId, any other value
        /// lists all top-level requests. When closed is true, status 3 rows are left out in modes 0
        /// and 2. On an exception the list comes back with whatever rows were already added.
        /// </summary>
        public List<TVToolsDemande> getTVToolsDemandeSQL(int id, out int totalCount, string filter = "", int mode = 0, bool closed = true,
            int pageSize = 0, int pageNumber = 0, bool skipContent = false, string sortField = "", string sortDirection = "", string filterExpression = "")
        {
            totalCount = 0;
            var theDemandList = new List<TVToolsDemande>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String theSelect = "";
                    bool useIDParam = false;
                    switch (mode)
                    {
                        case 1:
                            theSelect = "WHERE Demandes.compteur=@id";
                            useIDParam = true;
                            break;
                        case 2:
                            // Here closed true adds Status<>3, so status 3 requests appear only
                            // when closed is false.
                            if (!closed)
                                theSelect = "WHERE Demandes.CreatedId=@id AND Demandes.demandParentId=0";
                            else
                                theSelect = "WHERE Demandes.CreatedId=@id AND Demandes.Status<>3 AND Demandes.demandParentId=0";
                            useIDParam = true;
                            break;
                        case 3:
                            theSelect = "WHERE Demandes.compteur=@id";
                            useIDParam = true;
                            break;
                        case 4:
                            theSelect = "WHERE Demandes.demandId=@id";
                            useIDParam = true;
                            break;
                        // Modes 0, 5 and any unknown value land here and use no @id parameter, so
                        // id has no effect for them.
                        default:
                            theSelect = "WHERE Demandes.demandParentId = 0";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand();
                    myCommand.Connection = myConnection;
                    
                    // @id is added only when the clause references it; the count runs on
                    // myCommand, and the main query copies these parameters later.
                    if (useIDParam)
                    {
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }

                    bool filterHasStatus = false;
                    // The JSON filter applies only to list modes (0, 2, 5 and others); modes 1, 3
                    // and 4 ignore it. myCommand is passed to ConvertFilterToSql, and every
                    // parameter on myCommand is later copied to the main query.
                    if (!string.IsNullOrEmpty(filterExpression) && mode != 1 && mode != 3 && mode != 4)
                    {
                        try
                        {
                            // Désérialiser l'expression de filtre JSON
                            dynamic filterObj = Newtonsoft.Json.JsonConvert.DeserializeObject(filterExpression);
                            
                            // Détecter et préparer un filtre sur status si présent
                            filterHasStatus = DetectStatusFilter(filterObj);
                            
                            // Convertir le filtre en clause SQL WHERE (sans mots-clés WHERE/AND initiaux)
                            string filterClause = ConvertFilterToSql(filterObj, myCommand);
                            
                            // Ajouter la clause de filtre à la requête WHERE existante
                            if (!string.IsNullOrEmpty(filterClause))
                            {
                                // Appending with AND works because every branch of the switch
                                // already starts the clause with WHERE.
                                theSelect = theSelect + " AND " + filterClause;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad filter is logged and dropped, and the query runs with the base
                            // condition only; if deserialization itself fails, filterHasStatus
                            // stays false and the default status exclusion still applies in mode
                            // 0.
                            AjouteDebugSQL($"Erreur lors du parsing des filtres: {ex.Message}");
                            AjouteDebugSQL($"StackTrace: {ex.StackTrace}");
                        }
                    }

                    // Only mode 0 gets this default. An explicit Status filter turns it off so
                    // status 3 requests can be reached through the filter, and closed false turns
                    // it off too. Example: mode 0, closed true, filter ["Priority",">",2] gives
                    // WHERE Demandes.demandParentId = 0 AND the priority clause AND
                    // Demandes.Status<>3.
                    if (mode == 0 && !filterHasStatus && closed)
                    {
                        theSelect += " AND Demandes.Status<>3";
                    }

                    // Count query with real db env filter
                    if (mode == 1 || mode == 3 || mode == 4 || mode == 5)
                    {
                        // Both branches run the same count over theSelect alone, without ORDER BY
                        // or paging, so totalCount is the full match count; 45 matches with
                        // pageSize 20 make three pages.
                        String countQuery = "SELECT COUNT(*) FROM Demandes " + theSelect;
                        myCommand.CommandText = countQuery;
                        // COUNT(*) returns an int, so the direct cast holds.
                        totalCount = (int)myCommand.ExecuteScalar();
                    }
                    else
                    {
                        String countQuery = "SELECT COUNT(*) FROM Demandes " + theSelect;
                        myCommand.CommandText = countQuery;
                        totalCount = (int)myCommand.ExecuteScalar();
                    }

                    // Sélection adaptative des champs - exclure ContentForFrontEnd pour les listes
                    String selectFields = skipContent ? 
                        "compteur, userLevelId, demandParentId, Created, CreatedId, CreatedName, LastUpdated, LastUpdatedId, LastUpdatedName, Status, AssigneeId, AssigneeName, Priority, AuthorId, AuthorName, Title, Extra, StoreName, CategoryId, CategoryName, TicketID" : 
                        "*";

                    String sqlTools = "";
                    
                    // MODE 4: Toujours trier par date de création décroissante
                    if (mode == 4)
                    {
                        // Mode 4 ignores sortField and always lists newest first.
                        sqlTools = "ORDER BY Demandes.Created DESC";
                    }
                    else
                    {
                        // Validation et sécurisation des paramètres de tri pour les autres modes
                        sqlTools = "ORDER BY Demandes.Created DESC"; // Tri par défaut
                        
                        // Modes 1 and 3 keep the default order. Other modes use sortField only if
                        // IsValidColumnName accepts it, because the name is placed into the SQL
                        // text and cannot be a parameter; an unknown name quietly falls back to
                        // Created DESC.
                        if (!string.IsNullOrEmpty(sortField) && mode != 1 && mode != 3)
                        {
                            // Validation des noms de colonnes autorisées pour éviter l'injection SQL
                            if (IsValidColumnName(sortField))
                            {
                                // Only "desc" in any letter case gives DESC; any other value,
                                // including empty, gives ASC.
                                string safeDirection = sortDirection.ToLower() == "desc" ? "DESC" : "ASC";
                                sqlTools = $"ORDER BY Demandes.{sortField} {safeDirection}";
                            }
                        }
                    }

                    // Ajouter la pagination si nécessaire - seulement pour les listes, pas pour les demandes unitaires
                    String limitClause = "";
                    bool useLimit = false;
                    int offset = 0;
                    
                    // Paging needs both values above zero and is skipped for modes 1, 3 and 5,
                    // which return every match. OFFSET/FETCH is accepted here because an ORDER BY
                    // clause is always present.
                    if (pageSize > 0 && pageNumber > 0 && mode != 1 && mode != 3 && mode != 5)
                    {
                        // pageNumber is 1-based: pageNumber 3 with pageSize 20 gives offset 40, so
                        // rows 41 to 60 are returned.
                        offset = (pageNumber - 1) * pageSize;
                        limitClause = " OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY";
                        useLimit = true;
                    }

                    // Exécution de la requête SQL
                    String theRequest = $"SELECT {selectFields} FROM Demandes {theSelect} {sqlTools} {limitClause}";
                    // A second command runs the main query. A SqlParameter cannot belong to two
                    // commands' collections, so the loop below copies each one by name and value,
                    // and AddWithValue infers its type from the value.
                    SqlCommand theCommand = new SqlCommand(theRequest, myConnection);
                    
                    // Copier tous les paramètres déjà ajoutés à myCommand vers theCommand
                    foreach (SqlParameter param in myCommand.Parameters)
                    {
                        theCommand.Parameters.AddWithValue(param.ParameterName, param.Value);
                    }

                    // Ajouter paramètres de pagination si nécessaire
                    if (useLimit)
                    {
                        theCommand.Parameters.Add("@offset", SqlDbType.Int).Value = offset;
                        theCommand.Parameters.Add("@pageSize", SqlDbType.Int).Value = pageSize;
                    }

                    // The using block closes this reader before the child query below opens
                    // another reader on the same connection.
                    using (SqlDataReader myReader = theCommand.ExecuteReader())
                    {
                        while (myReader.Read())
                        {
                            // Fields are read by position, not by name. With skipContent the
                            // explicit column list fixes the order; with * the mapping relies on
                            // the table's column order matching it, with ContentForFrontEnd at
                            // position 16. Null columns leave the object's defaults in place.
                            TVToolsDemande technicien = new TVToolsDemande();
                            
                            // Index 0: compteur
                            if (!myReader.IsDBNull(0)) technicien.compteur = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) technicien.userLevelId = myReader.GetInt32(1);
                            if (!myReader.IsDBNull(2)) technicien.demandParentId = myReader.GetInt32(2);
                            if (!myReader.IsDBNull(3)) technicien.Created = myReader.GetDateTime(3);
                            if (!myReader.IsDBNull(4)) technicien.CreatedId = myReader.GetInt32(4);
                            if (!myReader.IsDBNull(5)) technicien.CreatedName = myReader.GetString(5);
                            if (!myReader.IsDBNull(6)) technicien.LastUpdated = myReader.GetDateTime(6);
                            if (!myReader.IsDBNull(7)) technicien.LastUpdatedId = myReader.GetInt32(7);
                            if (!myReader.IsDBNull(8)) technicien.LastUpdatedName = myReader.GetString(8);
                            if (!myReader.IsDBNull(9)) technicien.Status = myReader.GetInt32(9);
                            if (!myReader.IsDBNull(10)) technicien.AssigneeId = myReader.GetInt32(10);
                            if (!myReader.IsDBNull(11)) technicien.AssigneeName = myReader.GetString(11);
                            if (!myReader.IsDBNull(12)) technicien.Priority = myReader.GetInt32(12);
                            if (!myReader.IsDBNull(13)) technicien.AuthorId = myReader.GetInt32(13);
                            if (!myReader.IsDBNull(14)) technicien.AuthorName = myReader.GetString(14);
                            if (!myReader.IsDBNull(15)) technicien.Title = myReader.GetString(15);
                            
                            // Ajustement des index selon si ContentForFrontEnd est inclus ou non
                            int contentFieldOffset = 0;
                            // With * and at least 17 columns, position 16 holds ContentForFrontEnd
                            // and the later fields start at 17. Otherwise the offset of -1 shifts
                            // them down, so with skipContent Extra is read at 16 and TicketID at
                            // 20.
                            if (!skipContent && myReader.FieldCount > 16)
                            {
                                if (!myReader.IsDBNull(16)) technicien.ContentForFrontEnd = myReader.GetString(16);
                            }
                            else
                            {
                                technicien.ContentForFrontEnd = null;
                                contentFieldOffset = -1; // Décalage de 1 si ContentForFrontEnd est à null
                            }
                            
                            // Each of these reads checks FieldCount first, so a shorter result row
                            // leaves the remaining fields at their defaults.
                            if (myReader.FieldCount > 17 + contentFieldOffset && !myReader.IsDBNull(17 + contentFieldOffset)) technicien.Extra = myReader.GetString(17 + contentFieldOffset);
                            if (myReader.FieldCount > 18 + contentFieldOffset && !myReader.IsDBNull(18 + contentFieldOffset)) technicien.StoreName = myReader.GetString(18 + contentFieldOffset);
                            if (myReader.FieldCount > 19 + contentFieldOffset && !myReader.IsDBNull(19 + contentFieldOffset)) technicien.CategoryId = myReader.GetInt32(19 + contentFieldOffset);
                            if (myReader.FieldCount > 20 + contentFieldOffset && !myReader.IsDBNull(20 + contentFieldOffset)) technicien.CategoryName = myReader.GetString(20 + contentFieldOffset);
                            if (myReader.FieldCount > 21 + contentFieldOffset && !myReader.IsDBNull(21 + contentFieldOffset)) technicien.TicketID = myReader.GetInt32(21 + contentFieldOffset);
                            
                            theDemandList.Add(technicien);
                        }
                    }

                    // Mode 1: charger aussi les demandes enfants
                    if (mode == 1 && theDemandList.Count > 0)
                    {
                        // For a single-request lookup, the direct children of that request are
                        // appended after it, newest first. They load only when the parent was
                        // found, and @parentId takes the same id that found the parent. These rows
                        // are neither counted in totalCount nor paged.
                        String childrenQuery = $"SELECT {selectFields} FROM Demandes WHERE Demandes.demandParentId=@parentId ORDER BY Demandes.Created DESC";
                        SqlCommand childrenCommand = new SqlCommand(childrenQuery, myConnection);
                        childrenCommand.Parameters.Add("@parentId", SqlDbType.Int).Value = id;
                        
                        using (SqlDataReader childrenReader = childrenCommand.ExecuteReader())
                        {
                            while (childrenReader.Read())
                            {
                                TVToolsDemande child = new TVToolsDemande();
                                
                                // Index 0: compteur
                                if (!childrenReader.IsDBNull(0)) child.compteur = childrenReader.GetInt32(0);
                                if (!childrenReader.IsDBNull(1)) child.userLevelId = childrenReader.GetInt32(1);
                                if (!childrenReader.IsDBNull(2)) child.demandParentId = childrenReader.GetInt32(2);
                                if (!childrenReader.IsDBNull(3)) child.Created = childrenReader.GetDateTime(3);
                                if (!childrenReader.IsDBNull(4)) child.CreatedId = childrenReader.GetInt32(4);
                                if (!childrenReader.IsDBNull(5)) child.CreatedName = childrenReader.GetString(5);
                                if (!childrenReader.IsDBNull(6)) child.LastUpdated = childrenReader.GetDateTime(6);
                                if (!childrenReader.IsDBNull(7)) child.LastUpdatedId = childrenReader.GetInt32(7);
                                if (!childrenReader.IsDBNull(8)) child.LastUpdatedName = childrenReader.GetString(8);
                                if (!childrenReader.IsDBNull(9)) child.Status = childrenReader.GetInt32(9);
                                if (!childrenReader.IsDBNull(10)) child.AssigneeId = childrenReader.GetInt32(10);
                                if (!childrenReader.IsDBNull(11)) child.AssigneeName = childrenReader.GetString(11);
                                if (!childrenReader.IsDBNull(12)) child.Priority = childrenReader.GetInt32(12);
                                if (!childrenReader.IsDBNull(13)) child.AuthorId = childrenReader.GetInt32(13);
                                if (!childrenReader.IsDBNull(14)) child.AuthorName = childrenReader.GetString(14);
                                if (!childrenReader.IsDBNull(15)) child.Title = childrenReader.GetString(15);
                                
                                // Ajustement des index selon si ContentForFrontEnd est inclus ou non
                                int contentFieldOffset = 0;
                                if (!skipContent && childrenReader.FieldCount > 16)
                                {
                                    if (!childrenReader.IsDBNull(16)) child.ContentForFrontEnd = childrenReader.GetString(16);
                                }
                                else
                                {
                                    child.ContentForFrontEnd = null;
                                    contentFieldOffset = -1; // Décalage de 1 si ContentForFrontEnd est à null
                                }
                                
                                // Child rows are mapped only up to Extra, so StoreName,
                                // CategoryId, CategoryName and TicketID keep their default values
                                // on children.
                                if (childrenReader.FieldCount > 17 + contentFieldOffset && !childrenReader.IsDBNull(17 + contentFieldOffset)) child.Extra = childrenReader.GetString(17 + contentFieldOffset);
                                
                                theDemandList.Add(child);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the insert, this only logs and does not set error. The returned list may
                // be empty or partly filled, and totalCount keeps any value already assigned.
                AjouteDebugSQL($"getTVToolsDemandeSQL exception:" + ex.Message);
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
            return theDemandList;
        }

        // <summary>
        /// Détecte si le filtre contient un filtrage sur le champ status
        /// </summary>
        private bool DetectStatusFilter(dynamic filterObj)
        {
            // Returns true when the parsed filter has a condition on the field Status, compared
            // case-insensitively, at any depth of and/or groups. A triple whose first item is
            // Status counts as a simple condition. A group either starts with "and" or "or"
            // followed by sub-filters, or has the form [left, "and"|"or", right], and both forms
            // recurse. Any other shape, such as a two-item negation, returns false.
            try
            {
                // Vérifier si l'objet n'est pas null
                if (filterObj == null)
                    return false;

                // Vérifier un filtre simple [field, operator, value]
                if (filterObj is System.Collections.IList filterArray && filterArray.Count == 3)
                {
                    // Example: ["status","=",3] matches here.
                    // [["Status","=",1],"and",["Priority",">",2]] does not, since its first item
                    // is a list, and is found instead by the three-item check below through its
                    // left side.
                    if (filterArray[0] != null && string.Equals(filterArray[0].ToString(), "Status", StringComparison.OrdinalIgnoreCase))
                    {
                        AjouteDebugSQL(string.Format("Filtre simple sur Status détecté: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(filterObj)));
                        return true;
                    }
                }

                // Vérifier un filtre composé (ex: [filtre1, 'and', filtre2])
                if (filterObj is System.Collections.IList complexFilter && complexFilter.Count >= 2)
                {
                    string firstItem = complexFilter[0]?.ToString()?.ToLowerInvariant();

                    // Si c'est un groupe avec opérateur logique (and/or)
                    if (firstItem == "and" || firstItem == "or")
                    {
                        // Vérifier chaque sous-filtre
                        for (int i = 1; i < complexFilter.Count; i++)
                        {
                            if (DetectStatusFilter(complexFilter[i]))
                                return true;
                        }
                    }

                    // Si c'est un filtre composé avec opérateur logique (vue.js format: [filter1, 'and', filter2])
                    if (complexFilter.Count == 3 &&
                        (complexFilter[1]?.ToString()?.ToLowerInvariant() == "and" ||
                         complexFilter[1]?.ToString()?.ToLowerInvariant() == "or"))
                    {
                        // Vérifier les filtres de chaque côté
                        return DetectStatusFilter(complexFilter[0]) || DetectStatusFilter(complexFilter[2]);
                    }
                }

                // Plain triples on other fields, such as ["Priority",">",2], end here because
                // neither their first nor their middle item is and/or.
                return false;
            }
            catch (Exception ex)
            {
                // An error counts as no Status filter, which lets the default Status<>3 condition
                // apply in mode 0.
                AjouteDebugSQL($"Erreur dans DetectStatusFilter: {ex.Message}");
                return false;
            }
        }

        // <summary>
        /// Valide que le nom de colonne fait partie des colonnes autorisées pour éviter l'injection SQL
        /// </summary>
        private bool IsValidColumnName(string columnName)
        {
            // Whitelist for ORDER BY. Contains uses ordinal, case-sensitive string equality, so
            // "created" is rejected and the caller keeps Created DESC. ContentForFrontEnd is not
            // listed, so it cannot be used as a sort field.
            string[] allowedColumns = {
                "compteur", "userLevelId", "demandParentId", "Created", "CreatedId", "CreatedName",
                "LastUpdated", "LastUpdatedId", "LastUpdatedName", "Status", "AssigneeId", "AssigneeName",
                "Priority", "AuthorId", "AuthorName", "Title", "Extra", "StoreName",
                "CategoryId", "CategoryName", "TicketID"
            };
            return allowedColumns.Contains(columnName);
        }
    }
}
