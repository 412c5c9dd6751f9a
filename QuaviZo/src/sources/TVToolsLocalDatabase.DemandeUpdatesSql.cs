/*
 * Builds and runs SQL Server statements for the Demandes table. It turns JSON filter arrays into
 * WHERE fragments that use parameters, updates, inserts and deletes request rows, and keeps two
 * stored procedures at an expected version. ProcessSimpleFilter turns one [field, operator, value]
 * triple into a fragment. ProcessPairFilter joins the SQL that ConvertFilterToSql returns for the
 * two outer elements of a [left, 'and'/'or', right] triple. Each leaf adds its own SqlParameter
 * objects to the shared SqlCommand, so the returned text only works together with that command's
 * parameters. The update, insert and delete methods each open their own connection from
 * myConnectionString, store any exception message in the error field, and close the connection in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.SqlServer.Server;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// A diagnostic entry point that deserializes the JSON and logs the runtime types it finds.
        /// It hands the value to ConvertFilterToSql only when the value is a three-element array,
        /// its first element is an array, and its second element is "and" or "or" in any case. Any
        /// other shape, and any exception, returns null. Example:
        /// [["Status","=",1],"and",["Priority","&gt;",2]] reaches the converter, while
        /// ["Status","=",1] is logged as not recognised and yields null.
        /// </summary>
        public string TestFilterStructure(string filterJson)
        {
            try
            {
                AjouteDebugSQL("TestFilterStructure - Analyse de: " + filterJson);

                // Deserializer
                dynamic emptyFilter = JsonConvert.DeserializeObject<dynamic>(filterJson);
                // The null-conditional chain lets the JSON literal null, which deserializes to
                // null, log "null" instead of throwing.
                string filterType = emptyFilter?.GetType()?.FullName ?? "null";
                AjouteDebugSQL("TestFilterStructure - Type: " + filterType);

                // A JArray is recognised here through the non-generic IList it implements, so the
                // checks below work on the deserialized JToken tree.
                if (emptyFilter is System.Collections.IList)
                {
                    var jArray = emptyFilter as System.Collections.IList;
                    AjouteDebugSQL(string.Format("TestFilterStructure - C'est un tableau de {0} éléments", jArray.Count));

                    // Only a three-element array can have the [left, operator, right] form;
                    // shorter or longer arrays fall through to the "not recognised" path.
                    if (jArray.Count == 3)
                    {
                        var element1 = jArray[0];
                        var element2 = jArray[1];
                        var element3 = jArray[2];

                        var type1 = element1?.GetType()?.FullName ?? "null";
                        var type2 = element2?.GetType()?.FullName ?? "null";
                        var type3 = element3?.GetType()?.FullName ?? "null";

                        AjouteDebugSQL("TestFilterStructure - Élément 1: Type=" + type1);
                        AjouteDebugSQL("TestFilterStructure - Élément 2: Type=" + type2);
                        AjouteDebugSQL("TestFilterStructure - Élément 3: Type=" + type3);

                        // Vérifier le format [[filtre1], 'and'/'or', filtre2]
                        if (element1 is System.Collections.IList)
                        {
                            AjouteDebugSQL("TestFilterStructure - Le premier élément est un tableau");

                            // After JSON deserialization the operator arrives as a JValue rather
                            // than a string, so both are accepted. ToString on a JValue string
                            // gives its bare text without quotes, which the comparison below
                            // needs.
                            if (element2 is string || element2 is Newtonsoft.Json.Linq.JValue)
                            {
                                string operatorTest = element2.ToString();
                                bool isOperator = operatorTest.ToLowerInvariant() == "and" || operatorTest.ToLowerInvariant() == "or";

                                AjouteDebugSQL(string.Format("TestFilterStructure - Le second élément est: {0}, Est opérateur: {1}", operatorTest, isOperator));

                                if (isOperator)
                                {
                                    AjouteDebugSQL("TestFilterStructure - Structure identifiée: [[filtre1], 'and'/'or', filtre2]");
                                    AjouteDebugSQL("TestFilterStructure - C'est un filtre complexe imbriqué");

                                    // This command only collects the parameters created during
                                    // conversion. This method returns just the SQL text and does
                                    // not execute the command.
                                    SqlCommand testCommand = new SqlCommand();
                                    testCommand.Connection = new SqlConnection(myConnectionStringRead);

                                    // Appeler le vrai processeur de filtre
                                    string sqlResult = ConvertFilterToSql(emptyFilter, testCommand);
                                    AjouteDebugSQL("TestFilterStructure - Résultat SQL: " + (sqlResult ?? "null"));

                                    return sqlResult;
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
                // Malformed JSON and any failure inside the converter are logged with their stack
                // trace and reported as null, the same result as an unrecognised structure.
                AjouteDebugSQL("TestFilterStructure - Exception: " + ex.Message);
                AjouteDebugSQL("TestFilterStructure - StackTrace: " + ex.StackTrace);
                return null;
            }
        }


        // Traitement d'un filtre simple [champ, opérateur, valeur] - VERSION SÉCURISÉE
        private string ProcessSimpleFilter(string field, string op, object value, SqlCommand command)
        {
            // Validation de sécurité des paramètres
            if (string.IsNullOrWhiteSpace(field) || string.IsNullOrWhiteSpace(op))
            {
                // An empty string is this method's result for "no condition". ProcessPairFilter
                // drops empty strings it gets back from ConvertFilterToSql instead of emitting an
                // empty pair of parentheses.
                LogSecurityEvent("Champ ou opérateur vide");
                return "";
            }

            // Validation des noms de colonnes (sécurité contre injection)
            if (!IsValidColumnName(field))
            {
                // The column name must pass IsValidColumnName here and is then cleaned again by
                // EscapeIdentifier below before it is written into the SQL text.
                LogSecurityEvent("Colonne non autorisée: " + field);
                return "";
            }

            // Générer un nom de paramètre unique et sécurisé
            string paramName = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // Préfixer avec le nom de la table pour éviter l'ambiguïté
            string tableColumn = EscapeIdentifier(field);

            // The operator is matched case-insensitively, so "Contains" and "CONTAINS" reach the
            // same branch; lowering leaves the symbolic operators unchanged.
            switch (op.ToLowerInvariant())
            {
                case "=":
                    // With a null value, '=' becomes IS NULL because "= NULL" never matches in
                    // SQL; no parameter is added in that case.
                    if (value == null)
                        return ("[Demandes].[" + tableColumn + "] IS NULL");

                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return ("[Demandes].[" + tableColumn + "] = " + paramName);

                case "<>":
                    // A null value turns '<>' into IS NOT NULL, mirroring the '=' case, again
                    // without adding a parameter.
                    if (value == null)
                        return ("[Demandes].[" + tableColumn + "] IS NOT NULL");

                    command.Parameters.Add(new SqlParameter(paramName, GetSqlParameterValue(value)));
                    return ("[Demandes].[" + tableColumn + "] <> " + paramName);

                case ">":
                case ">=":
                case "<":
                case "<=":
                    // Ordering comparisons against null have no meaningful SQL form, so a null
                    // value drops the condition entirely.
                    if (value == null)
                        return (""); // Ignorer les valeurs nulles pour les comparaisons

                    // The op text is copied verbatim into the SQL; the case labels above limit it
                    // to these four symbols. Example: field "Priority", op ">=", JSON value 2
                    // gives "[Demandes].[Priority] >= @param_xxxxxxxx", with the parameter bound
                    // to 2.
                    var sqlParamValue = GetSqlParameterValue(value);
                    command.Parameters.Add(new SqlParameter(paramName, sqlParamValue)); // Paramètre unique simple
                    // sqlParamValue is not null here: a null value returned above, and
                    // GetSqlParameterValue maps JSON null to DBNull.Value, so GetType does not
                    // throw.
                    AjouteDebugSQL($"ProcessSimpleFilter - Paramètre ajouté: {paramName} = {sqlParamValue} (Type: {sqlParamValue.GetType().Name})");

                    string result = $"[Demandes].[{tableColumn}] {op} {paramName}";
                    AjouteDebugSQL("ProcessSimpleFilter - Filtre comparaison: " + result);
                    return result;

                case "contains":
                    if (value == null)
                        return ("");

                    // LIKE wildcards in the user's text are bracket-escaped before this pattern's
                    // own % signs are added. Searching "50%" therefore matches the literal text,
                    // with the pattern "%50[%]%".
                    string containsPattern = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, "%" + containsPattern + "%"));
                    LogSecurityEvent("Filtre CONTAINS: " + tableColumn + " LIKE %" + containsPattern + "%");
                    return ("[Demandes].[" + tableColumn + "] LIKE " + paramName);

                case "startswith":
                    if (value == null)
                        return ("");

                    string startsPattern = SanitizeLikeParameter(value.ToString());
                    // The prefix match appends only a trailing wildcard: "ab" becomes "ab%".
                    command.Parameters.Add(new SqlParameter(paramName, startsPattern + "%"));
                    return ("[Demandes].[" + tableColumn + "] LIKE " + paramName);

                case "endswith":
                    if (value == null)
                        return ("");

                    string endsPattern = SanitizeLikeParameter(value.ToString());
                    // The suffix match puts the wildcard in front: "ab" becomes "%ab".
                    command.Parameters.Add(new SqlParameter(paramName, "%" + endsPattern));
                    return ("[Demandes].[" + tableColumn + "] LIKE " + paramName);

                case "notcontains":
                    if (value == null)
                        return ("");

                    string notContainsPattern = SanitizeLikeParameter(value.ToString());
                    command.Parameters.Add(new SqlParameter(paramName, "%" + notContainsPattern + "%"));
                    // Rows whose column is NULL are not returned, because NOT LIKE on NULL
                    // evaluates to unknown in SQL.
                    return ("[Demandes].[" + tableColumn + "] NOT LIKE " + paramName);

                case "isblank":
                    // The value is ignored and no parameter is added. It matches NULL, or text
                    // that is empty once leading and trailing spaces are trimmed.
                    return ("([Demandes].[" + tableColumn + "] IS NULL OR LTRIM(RTRIM([Demandes].[" + tableColumn + "])) = '')");

                case "isnotblank":
                    // This is the exact negation of isblank: the column is non-NULL and has at
                    // least one non-space character.
                    return ("([Demandes].[" + tableColumn + "] IS NOT NULL AND LTRIM(RTRIM([Demandes].[" + tableColumn + "])) <> '')");

                case "between":
                    // The value must be a list of exactly two items; anything else contributes no
                    // condition.
                    if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count != 2)
                        return ("");

                    // Each bound gets its own freshly generated parameter name, because the single
                    // paramName above can be bound to only one value.
                    string paramName1 = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                    string paramName2 = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);

                    var list = value as System.Collections.IList;
                    var val1 = list[0];
                    var val2 = list[1];

                    // If either bound is null the whole condition is dropped rather than turned
                    // into a one-sided comparison.
                    if (val1 == null || val2 == null)
                        return ("");

                    command.Parameters.Add(new SqlParameter(paramName1, GetSqlParameterValue(val1)));
                    command.Parameters.Add(new SqlParameter(paramName2, GetSqlParameterValue(val2)));

                    // SQL BETWEEN includes both ends. Example: field "Priority" with [1, 5] gives
                    // "[Demandes].[Priority] BETWEEN @param_a AND @param_b", matching 1 through 5.
                    return ("[Demandes].[" + tableColumn + "] BETWEEN " + paramName1 + " AND " + paramName2);

                case "in":
                    // A missing list or an empty list contributes no condition instead of the
                    // invalid SQL "IN ()".
                    if (!(value is System.Collections.IList) || ((System.Collections.IList)value).Count == 0)
                        return (""); // Ignorer les listes vides

                    var inList = value as System.Collections.IList;
                    var paramNames = new System.Collections.Generic.List<string>();

                    // Limitation du nombre d'éléments pour éviter les requêtes trop longues
                    int maxItems = Math.Min(inList.Count, 1000);

                    for (int i = 0; i < maxItems; i++)
                    {
                        // Null entries are skipped, so [null, 3] binds only 3; an IN list could
                        // never match NULL anyway.
                        if (inList[i] == null)
                            continue;

                        string inParamName = "@param_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                        command.Parameters.Add(new SqlParameter(inParamName, GetSqlParameterValue(inList[i])));
                        paramNames.Add(inParamName);
                    }

                    // A list that held only nulls leaves no parameters, so it contributes no
                    // condition.
                    if (paramNames.Count == 0)
                        return ("");

                    // Example: field "StoreName" with ["A","B"] gives "[Demandes].[StoreName] IN
                    // (@param_x, @param_y)", with one parameter per kept entry.
                    return ("[Demandes].[" + tableColumn + "] IN (" + String.Join(", ", paramNames) + ")");

                default:
                    // Unknown operators are logged with the security prefix and contribute no
                    // condition.
                    LogSecurityEvent("Opérateur non supporté: " + op);
                    return ("");
            }
        }


        private object ProcessPairFilter(System.Collections.Generic.List<object> filters, string condition, SqlCommand command, int depth)
        {
            AjouteDebugSQL(String.Format("ProcessPairFilter - Début avec condition={0}, depth={1}", condition, depth));

            // Only a case-insensitive "and" selects AND; any other value, including null or a
            // misspelling, selects OR.
            System.String condOperator = String.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";

            System.Collections.Generic.List<string> realSqlParts = new System.Collections.Generic.List<string>();

            // Parcourir seulement les éléments 1 et 2
            for (int i = 1; i <= 2; i++)
            {
                try
                {
                    AjouteDebugSQL(String.Format("ProcessPairFilter - Traitement du filtre {0}", i));
                    // filters[i] throws if the list has fewer than three elements. The catch below
                    // logs it and skips that side, so a two-element list can still yield the
                    // filters[1] operand.
                    var currentFilter = filters[i];

                    // The depth grows by one at each nesting level and is passed on to
                    // ConvertFilterToSql.
                    string sqlPart = ConvertFilterToSql(currentFilter, command, depth + 1);

                    if (!String.IsNullOrEmpty(sqlPart))
                    {
                        realSqlParts.Add("(" + sqlPart + ")");
                        AjouteDebugSQL(String.Format("ProcessPairFilter - Filtre {0} ajouté: {1}", i, sqlPart));
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one operand is logged and that operand dropped, so the other
                    // operand can still be returned on its own.
                    AjouteDebugSQL("ProcessPairFilter - Exception: " + ex.Message);
                }
            }

            // Both sides produced nothing, so the pair adds no condition to the enclosing filter.
            if (realSqlParts.Count == 0)
            {
                return "";
            }
            else
            {
                string finalCondition = System.String.Join(condOperator, realSqlParts);
                AjouteDebugSQL("ProcessPairFilter - Résultat: " + finalCondition);
                return finalCondition;
            }
        }








        /// <summary>
        /// Removes every character outside A-Z, a-z, 0-9 and underscore, then cuts the result to 64
        /// characters; e.g. "Store Name]--" becomes "StoreName". It returns "" for null or
        /// whitespace input, and also when every character is removed.
        /// </summary>
        private string EscapeIdentifier(string identifier)
        {
            if (string.IsNullOrWhiteSpace(identifier))
                return "";

            // Supprimer ou échapper les caractères dangereux
            var cleanIdentifier = System.Text.RegularExpressions.Regex.Replace(identifier, @"[^a-zA-Z0-9_]", "");

            // Limiter la longueur
            if (cleanIdentifier.Length > 64)
                cleanIdentifier = cleanIdentifier.Substring(0, 64);

            return cleanIdentifier;
        }

        /// <summary>
        /// "[" must be escaped first; if it came later, the brackets added by the %, _ and ^
        /// replacements would be escaped again. Example: "a_b%" becomes "a[_]b[%]". Null or empty
        /// input gives "".
        /// </summary>
        private string SanitizeLikeParameter(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "";

            // Échapper les caractères spéciaux de SQL LIKE
            string sanitized = input
                .Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("_", "[_]")
                .Replace("^", "[^]");

            return sanitized;
        }

        /// <summary>
        /// Prepares a filter value for a SqlParameter. Null becomes DBNull.Value. A JValue is
        /// unwrapped to its underlying CLR value and returned at once, so a string or date inside a
        /// JValue skips the length and range checks below. Plain strings over 4000 characters are
        /// cut to 4000. A DateTime outside 1900-01-01..2100-12-31 is replaced by the current local
        /// time. Anything else passes through unchanged.
        /// </summary>
        private object GetSqlParameterValue(object value)
        {
            if (value == null)
                return DBNull.Value;

            // Si c'est un JValue, extraire la vraie valeur
            if (value is Newtonsoft.Json.Linq.JValue jValue)
            {
                var actualValue = jValue.Value;
                // The JSON literal null gives a JValue whose Value is null, and SqlParameter needs
                // DBNull.Value to send SQL NULL.
                return actualValue ?? DBNull.Value;
            }

            // Vérifier la longueur pour les chaînes
            if (value is string str)
            {
                // Example: a 5000-character string is sent as its first 4000 characters.
                if (str.Length > 4000)
                {
                    return str.Substring(0, 4000);
                }
                return str;
            }

            // Vérifier les dates
            if (value is DateTime dateTime)
            {
                // Example: 1850-06-01 is out of range and is replaced by DateTime.Now at the
                // moment of the call; 2024-03-01 is kept.
                if (dateTime < new DateTime(1900, 1, 1) || dateTime > new DateTime(2100, 12, 31))
                {
                    return DateTime.Now; // Date par défaut sécurisée
                }
                return dateTime;
            }

            return value;
        }

        private void LogSecurityEvent(string message, Exception ex = null)
        {
            // Every message gets the "SÉCURITÉ: " prefix. When an exception is supplied, its
            // message and stack trace follow as two more log lines; the calls in this file pass
            // only a message.
            AjouteDebugSQL("SÉCURITÉ: " + message);
            if (ex != null)
            {
                AjouteDebugSQL("Exception: " + ex.Message);
                AjouteDebugSQL("Stack: " + ex.StackTrace);
            }
        }



        // cf https://msdn.microsoft.com/en-us/library/bb386925.aspx#Y1263
        #region TVToolsDemande
        public TVToolsDemande TVToolsDemandeUpdateSQL(TVToolsDemande demande)
        {
            // The connection is declared outside try so the finally block can close and dispose it
            // even if Open or the command throws.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Writes these fifteen columns on the row whose compteur equals
                    // demande.compteur. Created, CreatedId, CreatedName, userLevelId and
                    // demandParentId are left as stored.
                    string myStatement = "UPDATE Demandes SET Demandes.[LastUpdated]=@LastUpdated,Demandes.[LastUpdatedId]=@LastUpdatedId,Demandes.[LastUpdatedName]=@LastUpdatedName,Demandes.[Status]=@Status,Demandes.[AssigneeId]=@AssigneeId,Demandes.[AssigneeName]=@AssigneeName,Demandes.[Priority]=@Priority,Demandes.[AuthorId]=@AuthorId,Demandes.[AuthorName]=@AuthorName,Demandes.[Title]=@Title,Demandes.[ContentForFrontEnd]=@ContentForFrontEnd,Demandes.[Extra]=@Extra,Demandes.[StoreName]=@StoreName,Demandes.[CategoryId]=@CategoryId,Demandes.[CategoryName]=@CategoryName";
                    
                    // Ajouter TicketID s'il est défini
                    if (demande.TicketID > 0)
                    {
                        // TicketID is overwritten only when positive, so 0 keeps the stored ticket
                        // number. The same test appears again where the parameter is added; the
                        // two must stay in step so @TicketID is declared exactly when the text
                        // uses it.
                        myStatement += ",Demandes.[TicketID]=@TicketID";
                    }
                    
                    // If no row has this compteur, zero rows are affected and the method still
                    // returns demande, because the affected-row count is not checked.
                    myStatement += " WHERE ((Demandes.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(myStatement);
                    myCommand.Parameters.Add("@LastUpdated", System.Data.SqlDbType.DateTime).Value = demande.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedId", System.Data.SqlDbType.Int).Value = demande.LastUpdatedId;
                    // A null string is stored as an empty string, not NULL. Name columns are
                    // declared as NVarChar of size 512 here.
                    myCommand.Parameters.Add("@LastUpdatedName", System.Data.SqlDbType.NVarChar, 512).Value = demande.LastUpdatedName ?? "";
                    myCommand.Parameters.Add("@Status", System.Data.SqlDbType.Int).Value = demande.Status;
                    myCommand.Parameters.Add("@AssigneeId", System.Data.SqlDbType.Int).Value = demande.AssigneeId;
                    myCommand.Parameters.Add("@AssigneeName", System.Data.SqlDbType.NVarChar, 512).Value = demande.AssigneeName ?? "";
                    myCommand.Parameters.Add("@Priority", System.Data.SqlDbType.Int).Value = demande.Priority;
                    myCommand.Parameters.Add("@AuthorId", System.Data.SqlDbType.Int).Value = demande.AuthorId;
                    myCommand.Parameters.Add("@AuthorName", System.Data.SqlDbType.NVarChar, 512).Value = demande.AuthorName ?? "";
                    myCommand.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 512).Value = demande.Title ?? "";
                    // A size of -1 declares the parameter as nvarchar(max) for the free-text
                    // content and Extra columns.
                    myCommand.Parameters.Add("@ContentForFrontEnd", System.Data.SqlDbType.NVarChar, -1).Value = demande.ContentForFrontEnd ?? "";
                    myCommand.Parameters.Add("@Extra", System.Data.SqlDbType.NVarChar, -1).Value = demande.Extra ?? "";
                    myCommand.Parameters.Add("@StoreName", System.Data.SqlDbType.NVarChar, 512).Value = demande.StoreName ?? "";
                    myCommand.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = demande.CategoryId;
                    myCommand.Parameters.Add("@CategoryName", System.Data.SqlDbType.NVarChar, 512).Value = demande.CategoryName ?? "";
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = demande.compteur;
                    
                    // Ajouter le paramètre TicketID s'il est défini
                    if (demande.TicketID > 0)
                    {
                        myCommand.Parameters.Add("@TicketID", System.Data.SqlDbType.Int).Value = demande.TicketID;
                    }
                    
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // The caller gets back the same instance it passed in; only exceptions lead to
                    // the null at the end.
                    return demande;
                    
                }
            }
            catch (Exception ex)
            {
                // The error field keeps the last failure message for callers, which otherwise see
                // only the null return.
                error = ex.Message;
                AjouteDebugSQL("TVToolsDemandeUpdateSQL: error:" + error);
                    
            } finally
            {
                if (myConnection != null)
                {
                    // Closing is needed only when Open succeeded; Dispose runs whenever the
                    // connection object was created.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Null reaches here only after an exception and tells the caller, including
            // updateOrCreateTVToolsDemandeSQL, that nothing was confirmed.
            return null;
        }

        public TVToolsDemande TVToolsDemandeAddSQL(TVToolsDemande demande)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only top-level requests, those with demandParentId 0, take a new ticket
                    // number; sub-requests are stored with TicketID 0.
                    if (demande.demandParentId == 0) // Pas de parent, c'est la demande principale
                    {
                        // Obtenir le prochain ID de ticket
                        string getNextTicketQuery = @"
                    DECLARE @NextTicketID INT;
                    
                    UPDATE Sequences 
                    SET @NextTicketID = CurrentValue, 
                        CurrentValue = CurrentValue + 1,
                        LastUpdated = GETUTCDATE()
                    WHERE SequenceName = 'TicketID';
                    
                    SELECT @NextTicketID;";
                        
                        // The UPDATE copies CurrentValue into @NextTicketID and increments it in
                        // the same statement, so the number returned is the value before the
                        // increment. With CurrentValue 1005, this returns 1005 and leaves 1006 for
                        // the next request.
                        SqlCommand getTicketCommand = new SqlCommand(getNextTicketQuery, myConnection);
                        object result = getTicketCommand.ExecuteScalar();
                        
                        // When no 'TicketID' row exists, the UPDATE touches nothing, @NextTicketID
                        // stays NULL, and ExecuteScalar returns DBNull.Value, which sends control
                        // to the seeding branch.
                        if (result != null && result != DBNull.Value)
                        {
                            demande.TicketID = Convert.ToInt32(result);
                        }
                        else
                        {
                            // S'il n'y a pas de séquence existante, en créer une
                            string createSequenceQuery = @"
                        INSERT INTO Sequences (SequenceName, CurrentValue, Description)
                        VALUES ('TicketID', 1001, 'Séquence pour les numéros de tickets');
                        
                        SELECT 1000;";
                            
                            // The first use creates the sequence row with 1001 and hands out 1000
                            // directly, so the next top-level request receives 1001.
                            SqlCommand createSeqCommand = new SqlCommand(createSequenceQuery, myConnection);
                            demande.TicketID = Convert.ToInt32(createSeqCommand.ExecuteScalar());
                        }
                    }
                    else
                    {
                        // Si c'est une sous-demande, utiliser l'ID 0 pour la requête SQL
                        demande.TicketID = 0;
                    }

                    // Inserts 21 columns. compteur is not listed; the new value is read back
                    // through @@Identity below.
                    string myStatement = "INSERT INTO Demandes([userLevelId],[demandParentId],[Created],[CreatedId],[CreatedName],[LastUpdated],[LastUpdatedId],[LastUpdatedName],[Status],[AssigneeId],[AssigneeName],[Priority],[AuthorId],[AuthorName],[Title],[ContentForFrontEnd],[Extra],[StoreName],[CategoryId],[CategoryName],[TicketID]) " +
                        "VALUES (@userLevelId,@demandParentId,@Created,@CreatedId,@CreatedName,@LastUpdated,@LastUpdatedId,@LastUpdatedName,@Status,@AssigneeId,@AssigneeName,@Priority,@AuthorId,@AuthorName,@Title,@ContentForFrontEnd,@Extra,@StoreName,@CategoryId,@CategoryName,@TicketID);";

                    SqlCommand myCommand = new SqlCommand(myStatement);
                    myCommand.Parameters.Add("@userLevelId", System.Data.SqlDbType.Int).Value = demande.userLevelId;
                    myCommand.Parameters.Add("@demandParentId", System.Data.SqlDbType.Int).Value = demande.demandParentId;
                    myCommand.Parameters.Add("@Created", System.Data.SqlDbType.DateTime).Value = demande.Created;
                    myCommand.Parameters.Add("@CreatedId", System.Data.SqlDbType.Int).Value = demande.CreatedId;
                    // Unlike the update, every text parameter in the insert is declared as
                    // nvarchar(max) with size -1.
                    myCommand.Parameters.Add("@CreatedName", System.Data.SqlDbType.NVarChar, -1).Value = demande.CreatedName ?? "";
                    myCommand.Parameters.Add("@LastUpdated", System.Data.SqlDbType.DateTime).Value = demande.LastUpdated;
                    myCommand.Parameters.Add("@LastUpdatedId", System.Data.SqlDbType.Int).Value = demande.LastUpdatedId;
                    myCommand.Parameters.Add("@LastUpdatedName", System.Data.SqlDbType.NVarChar, -1).Value = demande.LastUpdatedName ?? "";
                    myCommand.Parameters.Add("@Status", System.Data.SqlDbType.Int).Value = demande.Status;
                    myCommand.Parameters.Add("@AssigneeId", System.Data.SqlDbType.Int).Value = demande.AssigneeId;
                    myCommand.Parameters.Add("@AssigneeName", System.Data.SqlDbType.NVarChar, -1).Value = demande.AssigneeName ?? "";
                    myCommand.Parameters.Add("@Priority", System.Data.SqlDbType.Int).Value = demande.Priority;
                    myCommand.Parameters.Add("@AuthorId", System.Data.SqlDbType.Int).Value = demande.AuthorId;
                    myCommand.Parameters.Add("@AuthorName", System.Data.SqlDbType.NVarChar, -1).Value = demande.AuthorName ?? "";
                    myCommand.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, -1).Value = demande.Title ?? "";
                    myCommand.Parameters.Add("@ContentForFrontEnd", System.Data.SqlDbType.NVarChar, -1).Value = demande.ContentForFrontEnd ?? "";
                    myCommand.Parameters.Add("@Extra", System.Data.SqlDbType.NVarChar, -1).Value = demande.Extra ?? "";
                    myCommand.Parameters.Add("@StoreName", System.Data.SqlDbType.NVarChar, -1).Value = demande.StoreName ?? "";
                    myCommand.Parameters.Add("@CategoryId", System.Data.SqlDbType.Int).Value = demande.CategoryId;
                    myCommand.Parameters.Add("@CategoryName", System.Data.SqlDbType.NVarChar, -1).Value = demande.CategoryName ?? "";
                    myCommand.Parameters.Add("@TicketID", System.Data.SqlDbType.Int).Value = demande.TicketID;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The same command and open connection are reused because @@Identity is scoped
                    // to the session. It must run on this connection right after the INSERT. The
                    // old parameters stay attached but the new text does not reference them.
                    myStatement = "Select @@Identity";
                    myCommand.CommandText = myStatement;
                    var idCount = Convert.ToInt32(myCommand.ExecuteScalar());
                    // demande is updated in place, so the returned object carries both the
                    // database id and the ticket number assigned above.
                    demande.compteur = idCount;
                    myCommand.Dispose();

                    return demande;

                }
            }
            catch (Exception ex)
            {
                // On failure the message goes to the error field and the log, and the method falls
                // through to return null.
                error = ex.Message;
                AjouteDebugSQL("TVToolsDemandeAddSQL exception: " + error);
            } finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the row whose compteur equals id, then every row whose demandParentId equals id.
        /// Only direct children are removed, not children of children. The two deletes are separate
        /// statements, so if the second throws, the first has already taken effect. Failures are
        /// reported only through the error field and the log.
        /// </summary>
        public void TVToolsDemandeDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myStatement = "DELETE FROM Demandes WHERE ((Demandes.compteur)=@id);";

                    SqlCommand myCommand = new SqlCommand(myStatement);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    // on supprime aussi les contenus associes (children)
                    myStatement = "DELETE FROM Demandes WHERE ((Demandes.demandParentId)=@id);";

                    myCommand = new SqlCommand(myStatement);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVToolsDemandeDeleteSQL: error:" + error);
            } finally
            {
                if(myConnection!= null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();

                }
            }
        }
        /// <summary>
        /// compteur 0 marks a request not yet stored and routes it to the insert; any other value,
        /// including a negative one, routes it to the update. Null from either path means the call
        /// failed.
        /// </summary>
        public TVToolsDemande updateOrCreateTVToolsDemandeSQL(TVToolsDemande demande)
        {
            if (demande.compteur != 0)
            {
                return this.TVToolsDemandeUpdateSQL(demande);
            }
            else
            {
                return this.TVToolsDemandeAddSQL(demande);
            }
        }
        #endregion
        /// <summary>
        /// Vérifie si la procédure stockée GetMediaFullPath existe dans la base de données,
        /// sinon la crée avec les bons paramètres
        /// </summary>
        public void EnsureStoredProcedureExists()
        {
            // One connection is opened here and shared by all helper calls. The helpers neither
            // open nor close it, so they must run before the finally block closes it.
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                connection.Open();
                
                // Vérifier si la procédure existe déjà
                bool procExists = DoesProcedureExist(connection, "GetMediaFullPath");
                // Both procedures are checked the same way: existence first, then the version
                // marker, then creation if missing or dropped.
                bool procMediaIdExists = DoesProcedureExist(connection, "GetMediaIdFromPath");
                
                // Vérifier les versions des procédures existantes
                string currentVersion = string.Empty;
                string currentMediaIdVersion = string.Empty;
                
                if (procExists)
                {
                    // The version comes from a "-- Version:" comment line in the procedure's
                    // source text. Any value other than exactly "1.0.3", including "" when no
                    // marker is found, causes the procedure to be dropped and recreated.
                    currentVersion = GetProcedureVersion(connection, "GetMediaFullPath");
                    // Vérifier si la version est obsolète (avant 1.0.3)
                    if (currentVersion != "1.0.3") // Remplace avec la version la plus récente
                    {
                        // Supprimer l'ancienne version
                        DropProcedure(connection, "GetMediaFullPath");
                        // Clearing the flag makes the creation step below rebuild the procedure
                        // just dropped.
                        procExists = false;
                    }
                }
                
                if (procMediaIdExists)
                {
                    currentMediaIdVersion = GetProcedureVersion(connection, "GetMediaIdFromPath");
                    // Vérifier si la version est obsolète (avant 1.0.3)
                    if (currentMediaIdVersion != "1.0.3") // Remplace avec la version la plus récente
                    {
                        // Supprimer l'ancienne version
                        DropProcedure(connection, "GetMediaIdFromPath");
                        // Same reset for the second procedure, so its creation step runs as well.
                        procMediaIdExists = false;
                    }
                }
                
                // Si la procédure n'existe pas (ou a été supprimée) ou est obsolète, la créer
                if (!procExists)
                {
                    // Creation runs only for a procedure that was missing or just dropped; a
                    // procedure at "1.0.3" is left untouched.
                    CreateGetMediaFullPathProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetMediaFullPath créée avec succès.");
                }
                
                // Si la procédure GetMediaIdFromPath n'existe pas (ou a été supprimée) ou est obsolète, la créer
                if (!procMediaIdExists)
                {
                    CreateGetMediaIdFromPathProcedure(connection);
                    AjouteDebugSQL("Procédure stockée GetMediaIdFromPath créée avec succès.");
                }
            }
            catch (Exception ex)
            {
                // The prefix in the error field identifies which stage failed, because the helpers
                // also write their own messages there.
                error = "EnsureStoredProcedureExists error=" + ex.Message;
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
        /// Vérifie si la procédure stockée existe déjà dans la base de données
        /// </summary>
        private bool DoesProcedureExist(SqlConnection connection, string procedureName)
        {
            // Defaults to false. After an exception false is returned, so
            // EnsureStoredProcedureExists will attempt to create the procedure.
            bool exists = false;
            try
            {
                // The lookup matches on the procedure name alone, in any schema.
                string query = "SELECT COUNT(1) FROM sys.procedures WHERE name = @ProcedureName";
                SqlCommand cmd = new SqlCommand(query, connection);
                cmd.Parameters.AddWithValue("@ProcedureName", procedureName);
                
                // COUNT(1) returns an int, so the direct cast matches the scalar's type.
                int count = (int)cmd.ExecuteScalar();
                exists = (count > 0);
                
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                error = "DoesProcedureExist error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            
            return exists;
        }
        
        /// <summary>
        /// Récupère la version de la procédure stockée
        /// </summary>
        private string GetProcedureVersion(SqlConnection connection, string procedureName)
        {
            string version = string.Empty;
            try
            {
                // Cette requête récupère le code source de la procédure stockée
                string query = @"
            SELECT [definition]
            FROM sys.sql_modules m
            INNER JOIN sys.procedures p ON m.object_id = p.object_id
            WHERE p.name = @ProcedureName";
                
                SqlCommand cmd = new SqlCommand(query, connection);
                cmd.Parameters.AddWithValue("@ProcedureName", procedureName);
                
                // ExecuteScalar returns null when no row matches, and the cast to string accepts
                // null, leaving version empty.
                string procedureCode = (string)cmd.ExecuteScalar();
                cmd.Dispose();
                
                if (!string.IsNullOrEmpty(procedureCode))
                {
                    // Rechercher la version dans le code source
                    string versionMarker = "-- Version:";
                    // Example: a definition containing "-- Version: 1.0.3\r\n" yields " 1.0.3\r",
                    // which Trim turns into "1.0.3". If the marker is on the last line with no
                    // newline after it, endIndex is -1 and the version stays empty.
                    int versionIndex = procedureCode.IndexOf(versionMarker);
                    if (versionIndex >= 0)
                    {
                        int startIndex = versionIndex + versionMarker.Length;
                        int endIndex = procedureCode.IndexOf('\n', startIndex);
                        if (endIndex > startIndex)
                        {
                            version = procedureCode.Substring(startIndex, endIndex - startIndex).Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = "GetProcedureVersion error=" + ex.Message;
                AjouteDebugSQL(error);
            }
            
            return version;
        }
        
        /// <summary>
        /// Supprime une procédure stockée existante
        /// </summary>
        private void DropProcedure(SqlConnection connection, string procedureName)
        {
            try
            {
                // The name is placed in the statement text because DROP PROCEDURE cannot take a
                // parameter for the object name; the caller passes fixed literal names. The
                // OBJECT_ID test with type 'P' makes the statement do nothing when dbo has no such
                // procedure.
                string dropQuery = "IF OBJECT_ID('dbo." + procedureName + "', 'P') IS NOT NULL DROP PROCEDURE dbo." + procedureName;
                SqlCommand cmd = new SqlCommand(dropQuery, connection);
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // A failed drop is only logged. The caller still clears its flag and tries to
                // create the procedure, which then meets the existing one.
                error = "DropProcedure error=" + ex.Message;
                AjouteDebugSQL(error);
            }
        }
    }
}
