/*
 * Turns JSON filter expressions into parameterized WHERE fragments on the Demandes table, and
 * reads and writes Demandes rows in SQL Server. Filter text goes from TestFilterStructure into
 * ConvertFilterToSql, which in turn uses ProcessPairFilter and ProcessSimpleFilter;
 * ProcessPairFilter hands each side back to ConvertFilterToSql. Each of these helpers adds its
 * SqlParameter objects to the one SqlCommand passed down, so the returned text and that command's
 * Parameters collection must be used together. The add, update and delete methods each open their
 * own connection from myConnectionString, report failures through the shared error field and
 * AjouteDebugSQL instead of throwing, and close the connection in finally.
 * EnsureStoredProcedureExists keeps two stored procedures at the version marker it expects,
 * dropping and recreating them when the marker differs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Data;
using System.Web;
using System.Net.Http;
using DorvoMex.sources;
using Newtonsoft.Json;

namespace QuaviZo.sources{
    public partial class TVToolsLocalDatabase {

        /// <summary>
        /// Returns SQL only for a nested filter with three elements, such as
        /// [["Status","=",1],"and",["Priority","&gt;",2]]; every other shape, and any exception
        /// such as malformed JSON, logs why and returns null.
        /// </summary>
        public string TestFilterStructure(string filterJson)
        {
            try
            {
                AjouteDebugSQL($"TestFilterStructure - Analyse de: {filterJson}");
                
                // Désérialiser le JSON pour accéder à sa structure
                dynamic deserializedFilter = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(filterJson);
                // Records the runtime type of the parsed value, so the log shows what Json.NET
                // produced for the given text.
                string filterType = deserializedFilter?.GetType()?.FullName ?? "null";
                AjouteDebugSQL($"TestFilterStructure - Type: {filterType}");
                
                // Vérifier si c'est un tableau (IList)
                if (deserializedFilter is System.Collections.IList)
                {
                    // Reached only when the parsed value is a list; the counts and item types
                    // logged below explain why a shape was rejected.
                    System.Collections.IList filterArray = deserializedFilter as System.Collections.IList;
                    AjouteDebugSQL($"TestFilterStructure - C'est un tableau de {filterArray.Count} éléments");
                    
                    // Vérifier si le tableau contient trois éléments
                    if (filterArray.Count == 3)
                    {
                        object item0 = filterArray[0];
                        object item1 = filterArray[1];
                        object item2 = filterArray[2];
                        
                        // A null element logs as "null" instead of throwing, so the logging itself
                        // cannot end the check early.
                        string item0Type = item0?.GetType()?.FullName ?? "null";
                        string item1Type = item1?.GetType()?.FullName ?? "null";
                        string item2Type = item2?.GetType()?.FullName ?? "null";
                        
                        AjouteDebugSQL($"TestFilterStructure - Élément 1: Type={item0Type}");
                        AjouteDebugSQL($"TestFilterStructure - Élément 2: Type={item1Type}");
                        AjouteDebugSQL($"TestFilterStructure - Élément 3: Type={item2Type}");
                        
                        // Vérifier si c'est le cas [[filtres], "op", filtre]
                        if (item0 is System.Collections.IList)
                        {
                            AjouteDebugSQL($"TestFilterStructure - Le premier élément est un tableau");
                            
                            // Vérifier si l'élément 2 est un opérateur logique
                            if (item1 is string || item1 is Newtonsoft.Json.Linq.JValue)
                            {
                                // Json.NET wraps the operator in a JValue, whose ToString yields
                                // the plain text; the comparison ignores case, so "AND" and "Or"
                                // are also accepted.
                                string operatorStr = item1.ToString();
                                bool isLogicalOp = operatorStr.ToLowerInvariant() == "and" || operatorStr.ToLowerInvariant() == "or";
                                
                                AjouteDebugSQL($"TestFilterStructure - Le second élément est: {operatorStr}, Est opérateur: {isLogicalOp}");
                                
                                if (isLogicalOp)
                                {
                                    // Structure reconnue: [[filtre1], 'and'/'or', filtre2]
                                    AjouteDebugSQL("TestFilterStructure - Structure identifiée: [[filtre1], 'and'/'or', filtre2]");
                                    AjouteDebugSQL("TestFilterStructure - C'est un filtre complexe imbriqué");
                                    
                                    // Essayer de convertir
                                    var command = new SqlCommand();
                                    // This command only collects the parameters that
                                    // ConvertFilterToSql adds and is not executed here, so the
                                    // returned text is for inspection: its @param names have no
                                    // values outside this method.
                                    command.Connection = new SqlConnection(myConnectionStringRead);
                                    
                                    // Utiliser ConvertFilterToSql pour convertir
                                    string sqlFilter = ConvertFilterToSql(deserializedFilter, command);
                                    
                                    AjouteDebugSQL($"TestFilterStructure - Résultat SQL: {sqlFilter ?? "null"}");
                                    // May still be null or empty if ConvertFilterToSql could not
                                    // convert the filter; the logged result shows which.
                                    return sqlFilter;
                                }
                            }
                        }
                    }
                }
                
                AjouteDebugSQL("TestFilterStructure - Structure non reconnue");
                return null;
            }
            catch (Exception ex)
            {
                // Both message and stack are logged because the caller only receives null and
                // cannot tell an exception from an unrecognised structure.
                AjouteDebugSQL("TestFilterStructure - Exception: " + ex.Message);
                AjouteDebugSQL("TestFilterStructure - StackTrace: " + ex.StackTrace);
                return null;
            }
        }

        // Méthode de traitement d'un filtre simple sécurisée
        private string ProcessSimpleFilter(string field, string op, object value, SqlCommand command)
        {
            // Validation et sécurité des entrées
            if (string.IsNullOrWhiteSpace(field) || string.IsNullOrWhiteSpace(op))
            {
                // An empty string is the failure signal: ProcessPairFilter drops a side whose
                // result is empty, so the caller never sees a half-built condition.
                LogSecurityEvent("Champ ou opérateur vide", null);
                return ""; // Flag d'erreur dans les filtres complexes
            }

            // Validation de la colonne avec whitelist
            if (!IsValidColumnName(field))
            {
                // The column check runs before any parameter is added, so a rejected column leaves
                // the command untouched.
                LogSecurityEvent($"Colonne non autorisée: {field}", null);
                return ""; // Flag d'erreur dans les filtres complexes
            }

            // Génération de nom de paramètre unique et sécurisé
            string paramName = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
            // Square brackets are added below; EscapeIdentifier has already removed every
            // character outside letters, digits and underscore, so no bracket can reach the SQL
            // text.
            string quotedField = EscapeIdentifier(field);

            // Lowercasing makes the word operators such as "Contains" or "STARTSWITH" match their
            // case labels; the symbolic operators are unchanged by it.
            switch (op.ToLowerInvariant())
            {
                case "=":
                    // A null value becomes IS NULL rather than "= @param", because in SQL an
                    // equality with NULL is never true.
                    if (value == null)
                        return $"[Demandes].[{quotedField}] IS NULL";
                    
                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return $"[Demandes].[{quotedField}] = {paramName}";

                case "<>":
                    // For the same reason a null value becomes IS NOT NULL here.
                    if (value == null)
                        return $"[Demandes].[{quotedField}] IS NOT NULL";
                    
                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return $"[Demandes].[{quotedField}] <> {paramName}";

                // These four share one body: op is written into the SQL text as it is, which only
                // ever holds one of these four literal symbols, since no other value reaches this
                // branch.
                case ">":
                case ">=":
                case "<":
                case "<=":
                    // Pour les opérateurs de comparaison, vérifier que value est valide
                    if (value == null)
                        return ""; // Valeur invalide
                    
                    // GetSqlParameterValue unwraps JSON values and may shorten strings or replace
                    // out-of-range dates, so the value logged below is what is actually sent.
                    var sqlValue = GetSqlParameterValue(value);
                    
                    command.Parameters.Add(new SqlParameter(paramName, sqlValue));
                    // GetType cannot fail here: GetSqlParameterValue returns DBNull.Value instead
                    // of null.
                    AjouteDebugSQL($"ProcessSimpleFilter - Paramètre ajouté: {paramName} = {sqlValue} (Type: {sqlValue.GetType().Name})");
                    
                    string comparisonFilter = $"[Demandes].[{quotedField}] {op} {paramName}";
                    AjouteDebugSQL($"ProcessSimpleFilter - Filtre comparaison: {comparisonFilter}");
                    return comparisonFilter;

                case "contains":
                    if (value == null)
                        return ""; // Valeur invalide
                    
                    // Sanitiser la valeur LIKE pour éviter les injections
                    string containsValue = SanitizeLikeParameter(value.ToString());
                    // The wildcards are added after escaping, so only these outer % act as
                    // wildcards; an input of "a%b" is stored as "%a[%]b%" and matches only the
                    // literal text a%b.
                    command.Parameters.Add(new SqlParameter(paramName, $"%{containsValue}%"));
                    // Unlike the other LIKE operators, contains also logs its value through
                    // LogSecurityEvent.
                    LogSecurityEvent($"Filtre CONTAINS: {quotedField} LIKE %{containsValue}%");
                    return $"[Demandes].[{quotedField}] LIKE {paramName}";

                case "startswith":
                    if (value == null)
                        return ""; // Valeur invalide
                    
                    // Only a trailing % is added, so "AB" becomes "AB%" and matches values
                    // beginning with AB.
                    string startsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"{startsValue}%"));
                    return $"[Demandes].[{quotedField}] LIKE {paramName}";

                case "endswith":
                    if (value == null)
                        return ""; // Valeur invalide
                    
                    // Only a leading % is added, so "AB" becomes "%AB" and matches values ending
                    // with AB.
                    string endsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"%{endsValue}"));
                    return $"[Demandes].[{quotedField}] LIKE {paramName}";

                case "notcontains":
                    if (value == null)
                        return ""; // Valeur invalide
                    
                    // Built like contains, but the condition is negated with NOT LIKE.
                    string notContainsValue = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, $"%{notContainsValue}%"));
                    return $"[Demandes].[{quotedField}] NOT LIKE {paramName}";

                // Treats NULL, an empty string and a string of spaces alike as blank, so "   "
                // matches because LTRIM(RTRIM(...)) reduces it to ''.
                case "isblank":
                    // Pour isblank, pas de paramètre nécessaire
                    return $"([Demandes].[{quotedField}] IS NULL OR LTRIM(RTRIM([Demandes].[{quotedField}])) = '')";

                // The exact opposite of isblank: a value must be non-null and contain at least one
                // non-space character.
                case "isnotblank":
                    // Pour isnotblank, pas de paramètre nécessaire
                    return $"([Demandes].[{quotedField}] IS NOT NULL AND LTRIM(RTRIM([Demandes].[{quotedField}])) <> '')";

                // Expects a list of exactly two bounds, e.g. [10, 20]; any other count, or a value
                // that is not a list, fails with an empty string.
                case "between":
                    if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count != 2)
                        return ""; // Valeur invalide pour BETWEEN

                    // Each bound gets its own generated name, so the two parameters are distinct
                    // from each other and from any other parameter on the command.
                    string paramName1 = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
                    string paramName2 = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";

                    var listValue = value as System.Collections.IList;
                    var betweenValue1 = listValue[0];
                    var betweenValue2 = listValue[1];

                    // A null bound fails the whole filter instead of producing BETWEEN NULL, which
                    // would never match.
                    if (betweenValue1 == null || betweenValue2 == null)
                        return ""; // Valeurs invalides pour BETWEEN

                    command.Parameters.Add(new SqlParameter(paramName1, GetSqlParameterValue(betweenValue1)));
                    command.Parameters.Add(new SqlParameter(paramName2, GetSqlParameterValue(betweenValue2)));
                    
                    return $"[Demandes].[{quotedField}] BETWEEN {paramName1} AND {paramName2}";

                case "in":
                    // An empty list fails outright, because "IN ()" is not valid SQL.
                    if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count == 0)
                        return ""; // Valeur invalide pour IN

                    var inValues = value as System.Collections.IList;
                    var inParams = new List<string>();

                    // Limiter le nombre de paramètres IN pour éviter DoS
                    int maxInParams = Math.Min(inValues.Count, 1000); // Max 1000 valeurs dans IN
                    
                    for (int i = 0; i < maxInParams; i++)
                    {
                        // Null entries are skipped, so [1, null, 3] yields two parameters and "IN
                        // (@a, @b)".
                        if (inValues[i] == null)
                            continue;
                        
                        string paramIn = $"@param_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
                        command.Parameters.Add(new SqlParameter(paramIn, GetSqlParameterValue(inValues[i])));
                        inParams.Add(paramIn);
                    }

                    // Catches a list made only of nulls, which passed the count check above but
                    // produced no parameter.
                    if (inParams.Count == 0)
                        return ""; // Valeur invalide pour IN

                    return $"[Demandes].[{quotedField}] IN ({string.Join(", ", inParams)})";

                default:
                    // An unknown operator is logged with its raw text before the empty failure
                    // string is returned.
                    LogSecurityEvent($"Opérateur non supporté: {op}");
                    return ""; // Valeur invalide pour une requête complexe
            }
        }

        // Méthode de traitement d'une paire de filtres
        private object ProcessPairFilter(List<object> filters, string condition, SqlCommand command, int depth)
        {
            // filters is expected to have at least three items: a right-hand filter at index 2,
            // and a left-hand filter at index 1, which the loop below uses; index 0 is not read
            // here.
            AjouteDebugSQL($"ProcessPairFilter - Début avec condition={condition}, depth={depth}");
            
            // Any condition other than "and", in any case, is treated as OR, including null or a
            // misspelled word.
            string logicalOperator = string.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";
            List<string> filterConditions = new List<string>();

            // Traiter chaque filtre individuellement
            for (int i = 1; i <= 2; i++) // Commence à 1 car index 0 est la liste des filtres
            {
                try
                {
                    AjouteDebugSQL($"ProcessPairFilter - Traitement du filtre {i}");
                    // Recursion passes depth + 1 down to ConvertFilterToSql, which receives the
                    // same command, so nested parameters accumulate on it.
                    string filterResult = ConvertFilterToSql(filters[i], command, depth + 1);
                    if (!string.IsNullOrEmpty(filterResult))
                    {
                        // Each side is wrapped in parentheses so that an inner OR keeps its
                        // grouping when it is joined with AND.
                        filterConditions.Add($"({filterResult})");
                        AjouteDebugSQL($"ProcessPairFilter - Filtre {i} ajouté: {filterResult}");
                    }
                }
                catch (Exception ex)
                {
                    // An exception on one side is logged and that side is dropped; the other side
                    // is still used on its own.
                    AjouteDebugSQL($"ProcessPairFilter - Exception: {ex.Message}");
                }
            }

            // Both sides failing gives the empty failure string, so an outer pair drops this whole
            // pair in turn.
            if (filterConditions.Count == 0)
                return "";

            // The joined text has no outer parentheses; the caller supplies them, as this method
            // does for each side. Example: "(A)" and "(B)" with "and" give "(A) AND (B)".
            string result = string.Join(logicalOperator, filterConditions);
            AjouteDebugSQL($"ProcessPairFilter - Résultat: {result}");
            
            return result;
        }

        // Méthodes de sécurité SQL supplémentaires
        private string EscapeIdentifier(string identifier)
        {
            // Null or whitespace input gives an empty string rather than an exception.
            if (string.IsNullOrWhiteSpace(identifier))
                return "";

            // Supprimer tous les caractères non autorisés
            var regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_]");
            string cleaned = regex.Replace(identifier, "");
            
            // Limiter la longueur
            if (cleaned.Length > 64)
                cleaned = cleaned.Substring(0, 64);
            
            return cleaned;
        }

        private string SanitizeLikeParameter(string input)
        {
            // An empty string passes through, so contains with "" becomes "%%" and matches every
            // non-null value.
            if (string.IsNullOrEmpty(input))
                return "";

            // Échapper les caractères spéciaux LIKE
            string sanitized = input.Replace("[", "[[]")
                                  .Replace("%", "[%]")
                                  .Replace("_", "[_]")
                                  .Replace("^", "[^]");
            
            return sanitized;
        }

        /// <summary>
        /// Turns a filter value into what SqlParameter receives: null becomes DBNull.Value, and
        /// JSON values are unwrapped to their underlying .NET value.
        /// </summary>
        private object GetSqlParameterValue(object value)
        {
            if (value == null)
                return DBNull.Value;

            // Si la valeur provient du JSON, l'extraire du JValue
            if (value is Newtonsoft.Json.Linq.JValue jValue)
            {
                // A JValue is returned here, before the checks below, so the string-length and
                // date rules apply only to values that are not wrapped in a JValue.
                return jValue.Value ?? DBNull.Value;
            }

            // Validation et sanitisation des valeurs string
            if (value is string stringValue)
            {
                // Limiter la longueur pour éviter les attaques DoS
                if (stringValue.Length > 4000)
                    return stringValue.Substring(0, 4000);
                
                // Strings longer than 4000 characters are cut to their first 4000; shorter strings
                // are sent as they are.
                return stringValue; // Pas de sanitisation ici, les paramètres SQL sont sécurisés
            }

            // Validation des valeurs de date
            if (value is DateTime || value is DateTime?)
            {
                // Both patterns match a boxed DateTime, since a boxed nullable is either null,
                // which returned earlier, or a plain boxed DateTime.
                DateTime dtValue = value is DateTime dt ? dt : ((DateTime?)value).GetValueOrDefault();
                // Vérifier que la date est dans une plage raisonnable
                if (dtValue < new DateTime(1900, 1, 1) || dtValue > new DateTime(2100, 12, 31))
                    return DateTime.Now; // Valeur par défaut sécurisée
                // A date before 1 Jan 1900 or after 31 Dec 2100 was replaced by the current local
                // time just above; dates inside that range are returned unchanged.
                return dtValue;
            }

            // Numbers, booleans and other types are sent to SqlParameter as they are, which infers
            // the SQL type from the .NET type.
            return value; // Pas de sanitisation pour les autres types
        }

        // Méthode de logging pour l'audit de sécurité
        private void LogSecurityEvent(string message, Exception ex = null)
        {
            // Log simple pour l'audit de sécurité
            AjouteDebugSQL($"SÉCURITÉ: {message}");
            
            // The optional exception adds its message and stack trace as two separate log entries
            // after the main message.
            if (ex != null)
            {
                AjouteDebugSQL($"Exception: {ex.Message}");
                AjouteDebugSQL($"Stack: {ex.StackTrace}");
            }
        }


        /// <summary>
        /// Writes every editable column of the row whose compteur matches and returns the same
        /// object; on any exception it sets error and returns null.
        /// </summary>
        public TVToolsDemande TVToolsDemandeUpdateSQL(TVToolsDemande demande)
        {
            SqlConnection myConnection = null ;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    // Created, CreatedId, CreatedName, userLevelId and demandParentId are not in
                    // this SET list, so an update never changes them.
                    var sQLUPDATEdemande = @"UPDATE Demandes SET Demandes.[LastUpdated]=@LastUpdated,Demandes.[LastUpdatedId]=@LastUpdatedId,Demandes.[LastUpdatedName]=@LastUpdatedName,Demandes.[Status]=@Status,Demandes.[AssigneeId]=@AssigneeId,Demandes.[AssigneeName]=@AssigneeName,Demandes.[Priority]=@Priority,Demandes.[AuthorId]=@AuthorId,Demandes.[AuthorName]=@AuthorName,Demandes.[Title]=@Title,Demandes.[ContentForFrontEnd]=@ContentForFrontEnd,Demandes.[Extra]=@Extra,Demandes.[StoreName]=@StoreName,Demandes.[CategoryId]=@CategoryId,Demandes.[CategoryName]=@CategoryName";
                    
                    // Ajouter TicketID seulement si il a une valeur (pas 0)
                    if (demande.TicketID > 0)
                    {
                        // TicketID is written only when positive, so a request whose TicketID is 0
                        // keeps whatever ticket number the row already has.
                        sQLUPDATEdemande += ",Demandes.[TicketID]=@TicketID";
                    }
                    
                    // The row is chosen only by compteur; the number of rows changed is not
                    // checked, so a compteur that matches no row still returns the object.
                    sQLUPDATEdemande += " WHERE ((Demandes.compteur)=@compteur);";
                    var myCommand = new SqlCommand(sQLUPDATEdemande);
                    myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = demande.LastUpdatedId;
                    myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName ?? "";
                    myCommand.Parameters.Add("@Status", SqlDbType.Int).Value = demande.Status;
                    myCommand.Parameters.Add("@AssigneeId", SqlDbType.Int).Value = demande.AssigneeId;
                    myCommand.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, 512).Value = demande.AssigneeName ?? "";
                    myCommand.Parameters.Add("@Priority", SqlDbType.Int).Value = demande.Priority;
                    myCommand.Parameters.Add("@AuthorId", SqlDbType.Int).Value = demande.AuthorId;
                    myCommand.Parameters.Add("@AuthorName", SqlDbType.NVarChar, 512).Value = demande.AuthorName ?? "";
                    myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 512).Value = demande.Title ?? "";
                    // Size -1 maps to NVARCHAR(MAX) for the two long text columns; the short text
                    // columns use 512.
                    myCommand.Parameters.Add("@ContentForFrontEnd", SqlDbType.NVarChar, -1).Value = demande.ContentForFrontEnd ?? "";
                    myCommand.Parameters.Add("@Extra", SqlDbType.NVarChar, -1).Value = demande.Extra ?? "";
                    myCommand.Parameters.Add("@StoreName", SqlDbType.NVarChar, 512).Value = demande.StoreName ?? "";
                    myCommand.Parameters.Add("@CategoryId", SqlDbType.Int).Value = demande.CategoryId;
                    myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 512).Value = demande.CategoryName ?? "";
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = demande.compteur;
                    
                    // Ajouter TicketID seulement si il a une valeur (pas 0)
                    if (demande.TicketID > 0)
                    {
                        // This parameter must be added under the same condition as the SET clause
                        // above, otherwise the command would reference an undeclared @TicketID.
                        myCommand.Parameters.Add("@TicketID", SqlDbType.Int).Value = demande.TicketID;
                    }
                    myCommand.Connection = myConnection;
                    // Runs on the connection opened above; the command is given that connection
                    // just before execution.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    return demande;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVToolsDemandeUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Reached only when an exception was caught, so null means the update failed and error
            // holds the message.
            return null;
        }
        /// <summary>
        /// Inserts a new request, setting TicketID before the insert and compteur after it from the
        /// identity value, and returns the same object; on any exception it sets error and returns
        /// null.
        /// </summary>
        public TVToolsDemande TVToolsDemandeAddSQL(TVToolsDemande demande)
        {
            
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    
                    // Utilisation de la table Sequences pour un TicketID unique et synchronisé
                    if (demande.demandParentId == 0) // Seulement si ce n'est pas une demande esclave
                    {
                        // SQL Server : Utilisation de la table de séquences
                        var sqlGetNextTicket = @"
                            DECLARE @NextTicketID INT;
                            
                            UPDATE Sequences 
                            SET @NextTicketID = CurrentValue, 
                                CurrentValue = CurrentValue + 1,
                                LastUpdated = GETUTCDATE()
                            WHERE SequenceName = 'TicketID';
                            
                            SELECT @NextTicketID;";
                        
                        var getTicketCmd = new SqlCommand(sqlGetNextTicket, myConnection);
                        
                        
                        var result = getTicketCmd.ExecuteScalar();
                        // A NULL result means the sequence row does not exist yet, which selects
                        // the branch that creates it.
                        if (result != null && result != DBNull.Value)
                        {
                            demande.TicketID = Convert.ToInt32(result);
                        }
                        else
                        {
                            // Fallback si la séquence n'existe pas
                            var sqlCreateSequence = @"
                                INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                                VALUES ('TicketID', 1001, 'Séquence pour les numéros de tickets');
                                
                                SELECT 1000;";
                            
                            var createCmd = new SqlCommand(sqlCreateSequence, myConnection);
                            demande.TicketID = Convert.ToInt32(createCmd.ExecuteScalar());
                        }
                    }
                    else
                    {
                        // Pour les demandes esclaves, on laisse TicketID à 0
                        demande.TicketID = 0; // Les esclaves n'ont pas de TicketID propre
                    }

                    var sQLINSERTdemande = @"
                        INSERT INTO Demandes([userLevelId],[demandParentId],[Created],[CreatedId],[CreatedName],[LastUpdated],[LastUpdatedId],[LastUpdatedName],[Status],[AssigneeId],[AssigneeName],[Priority],[AuthorId],[AuthorName],[Title],[ContentForFrontEnd],[Extra],[StoreName],[CategoryId],[CategoryName],[TicketID]) 
                        VALUES (@userLevelId,@demandParentId,@Created,@CreatedId,@CreatedName,@LastUpdated,@LastUpdatedId,@LastUpdatedName,@Status,@AssigneeId,@AssigneeName,@Priority,@AuthorId,@AuthorName,@Title,@ContentForFrontEnd,@Extra,@StoreName,@CategoryId,@CategoryName,@TicketID);";
                    var myCommand = new SqlCommand(sQLINSERTdemande);
                    myCommand.Parameters.Add("@userLevelId", SqlDbType.Int).Value = demande.userLevelId;
                    myCommand.Parameters.Add("@demandParentId", SqlDbType.Int).Value = demande.demandParentId;
                    myCommand.Parameters.Add("@Created", SqlDbType.DateTime).Value = demande.Created;
                    myCommand.Parameters.Add("@CreatedId", SqlDbType.Int).Value = demande.CreatedId;
                    myCommand.Parameters.Add("@CreatedName", SqlDbType.NVarChar, -1).Value = demande.CreatedName ?? "";
                    myCommand.Parameters.Add("@LastUpdated", SqlDbType.DateTime).Value = demande.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedId", SqlDbType.Int).Value = demande.LastUpdatedId;
                    myCommand.Parameters.Add("@LastUpdatedName", SqlDbType.NVarChar, -1).Value = demande.LastUpdatedName ?? "";
                    myCommand.Parameters.Add("@Status", SqlDbType.Int).Value = demande.Status;
                    myCommand.Parameters.Add("@AssigneeId", SqlDbType.Int).Value = demande.AssigneeId;
                    myCommand.Parameters.Add("@AssigneeName", SqlDbType.NVarChar, -1).Value = demande.AssigneeName ?? "";
                    myCommand.Parameters.Add("@Priority", SqlDbType.Int).Value = demande.Priority;
                    myCommand.Parameters.Add("@AuthorId", SqlDbType.Int).Value = demande.AuthorId;
                    myCommand.Parameters.Add("@AuthorName", SqlDbType.NVarChar, -1).Value = demande.AuthorName ?? "";
                    myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, -1).Value = demande.Title ?? "";
                    myCommand.Parameters.Add("@ContentForFrontEnd", SqlDbType.NVarChar, -1).Value = demande.ContentForFrontEnd ?? "";
                    myCommand.Parameters.Add("@Extra", SqlDbType.NVarChar, -1).Value = demande.Extra ?? "";
                    myCommand.Parameters.Add("@StoreName", SqlDbType.NVarChar, -1).Value = demande.StoreName ?? "";
                    myCommand.Parameters.Add("@CategoryId", SqlDbType.Int).Value = demande.CategoryId;
                    myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, -1).Value = demande.CategoryName ?? "";
                    // Holds the number assigned above, or 0 for a child request.
                    myCommand.Parameters.Add("@TicketID", SqlDbType.Int).Value = demande.TicketID;


                    myCommand.Connection = myConnection;
                  
                    myCommand.ExecuteNonQuery(); 
                   
                    // @@Identity gives the last identity value created in this connection's
                    // session, so it must run on the same still-open connection right after the
                    // INSERT.
                    sQLINSERTdemande = "Select @@Identity";
                    myCommand.CommandText = sQLINSERTdemande;
                    // compteur is filled only at this point, so after a successful call
                    // updateOrCreateTVToolsDemandeSQL will treat this object as existing.
                    demande.compteur = Convert.ToInt32(myCommand.ExecuteScalar());//RECUPERATION ID INSERTION
                    myCommand.Dispose();
                   
                    return demande;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVToolsDemandeAddSQL exception: " + error);
               
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose(); // Libération des ressources
                }
            }
            
            // Reached only after an exception, so a null return means the insert or ticket
            // numbering failed and error holds the message.
            return null;
        }

        /// <summary>
        /// Deletes the row whose compteur equals id, then every row whose demandParentId equals id;
        /// failures set error and are not rethrown.
        /// </summary>
        public void TVToolsDemandeDeleteSQL(int id)
        {
            SqlConnection myConnection = null ;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null) {
                    myConnection.Open();
                    
                    
                    // The parent row is deleted first; if this statement throws, the child delete
                    // below is skipped.
                    var sQLDELETEdemande = "DELETE FROM Demandes WHERE ((Demandes.compteur)=@id);";
                    var myCommand = new SqlCommand(sQLDELETEdemande);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // Removes only direct children; rows whose parent is itself one of these
                    // children are not touched.
                    sQLDELETEdemande = "DELETE FROM Demandes WHERE ((Demandes.demandParentId)=@id);";
                    myCommand = new SqlCommand(sQLDELETEdemande);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVToolsDemandeDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
           
        }
        /// <summary>
        /// compteur 0 marks a request not yet stored, so it is inserted; any other value is treated
        /// as an existing row and updated.
        /// </summary>
        public TVToolsDemande updateOrCreateTVToolsDemandeSQL(TVToolsDemande demande)
        {
            if (demande.compteur != 0)
            {
                return TVToolsDemandeUpdateSQL(demande);
            }
            else
            {
                return TVToolsDemandeAddSQL(demande);
            }
        }

        /// <summary>
        /// For each of two stored procedures: drops it if its version marker is not 1.0.3, then
        /// creates it when missing or dropped; errors are logged to error and not rethrown.
        /// </summary>
        public void EnsureStoredProcedureExists()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                myConnection.Open();

                // Verify if the procedure exists
                bool getMediaProcedureExists = DoesProcedureExist(myConnection, "GetMediaFullPath");
                bool getMediaIdProcedureExists = DoesProcedureExist(myConnection, "GetMediaIdFromPath");
                string currentVersion = string.Empty;
                string currentGetMediaIdVersion = string.Empty;

                // Check version if the procedures exists
                if (getMediaProcedureExists)
                {
                    currentVersion = GetProcedureVersion(myConnection, "GetMediaFullPath");
                    // An empty version, which GetProcedureVersion returns when it cannot read a
                    // marker, also differs from 1.0.3 and so causes a drop and recreate.
                    if (currentVersion != "1.0.3") // Version actuelle de la procédure
                    {
                        DropProcedure(myConnection, "GetMediaFullPath");
                        // Resetting the flag makes the create step below rebuild the procedure in
                        // the same call.
                        getMediaProcedureExists = false;
                    }
                }

                // The second procedure is checked the same way, separately, so one being current
                // does not stop the other from being rebuilt.
                if (getMediaIdProcedureExists)
                {
                    currentGetMediaIdVersion = GetProcedureVersion(myConnection, "GetMediaIdFromPath");
                    if (currentGetMediaIdVersion != "1.0.3") // Version actuelle de la procédure
                    {
                        DropProcedure(myConnection, "GetMediaIdFromPath");
                        getMediaIdProcedureExists = false;
                    }
                }

                // Create or recreate the procedure if necessary
                if (!getMediaProcedureExists)
                {
                    // Creation runs only after any drop above, so an outdated procedure is
                    // replaced in one call.
                    CreateGetMediaFullPathProcedure(myConnection);
                    AjouteDebugSQL("Procédure stockée GetMediaFullPath créée avec succès.");
                }

                if (!getMediaIdProcedureExists)
                {
                    CreateGetMediaIdFromPathProcedure(myConnection);
                    AjouteDebugSQL("Procédure stockée GetMediaIdFromPath créée avec succès.");
                }

            }
            catch (Exception e)
            {
                error = "EnsureStoredProcedureExists error=" + e.Message;
                AjouteDebugSQL(error);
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

        // Method to check if the procedure exists
        private bool DoesProcedureExist(SqlConnection connection, string procedureName)
        {
            bool exists = false;

            try
            {
                // Matches by name only, in any schema, so a procedure of that name in another
                // schema also counts as existing.
                string query = @"SELECT COUNT(1) FROM sys.procedures WHERE name = @ProcedureName";

                SqlCommand command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@ProcedureName", procedureName);

                // COUNT returns an int, so the direct cast succeeds whenever the query runs.
                int result = (int)command.ExecuteScalar();
                exists = result > 0;

                command.Dispose();
            }
            catch (Exception e)
            {
                error = "DoesProcedureExist error=" + e.Message;
                AjouteDebugSQL(error);
            }

            return exists;
        }

        // Méthode pour obtenir la version actuelle de la procédure dans la base de données
        private string GetProcedureVersion(SqlConnection connection, string procedureName)
        {
            string version = string.Empty;

            try
            {

                string query = @"
            SELECT [definition]
            FROM sys.sql_modules m
            INNER JOIN sys.procedures p ON m.object_id = p.object_id
            WHERE p.name = @ProcedureName";

                SqlCommand command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@ProcedureName", procedureName);

                // Yields null when no procedure of that name exists, which the IsNullOrEmpty check
                // below handles.
                string procedureText = (string)command.ExecuteScalar();
                command.Dispose();

                if (!string.IsNullOrEmpty(procedureText))
                {
                    // Extraction de la version depuis le texte de la procédure
                    string versionMarker = "-- Version:";
                    // Only the first occurrence of the marker is read, and the search is
                    // case-sensitive.
                    int versionIndex = procedureText.IndexOf(versionMarker);
                    if (versionIndex >= 0)
                    {
                        int startIndex = versionIndex + versionMarker.Length;
                        // The value must end with a newline: a marker on the last line with no
                        // '\n' after it leaves version empty.
                        int endIndex = procedureText.IndexOf('\n', startIndex);
                        if (endIndex > startIndex)
                        {
                            // Trim removes the spaces and any '\r', so " 1.0.3\r" from "--
                            // Version: 1.0.3\r\n" becomes "1.0.3".
                            version = procedureText.Substring(startIndex, endIndex - startIndex).Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure, the error is recorded and the empty version is returned, which the
                // caller treats as outdated.
                error = "GetProcedureVersion error=" + e.Message;
                AjouteDebugSQL(error);
            }

            return version;
        }
    }
}
