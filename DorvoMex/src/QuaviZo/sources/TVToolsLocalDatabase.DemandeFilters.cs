using System;
using System.Dynamic;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using Chilkat;
using Newtonsoft.Json;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        public string myConnectionStringRead;

        #region Filtres SQL fonctionnels

        #region Méthodes de débogage des filtres
        /// <summary>
        /// Teste le traitement d'un filtre JSON et journalise sa structure
        /// </summary>
        /// <param name="filterJson">Filtre JSON à tester</param>
        /// <returns>Résultat du traitement du filtre</returns>
        public string TestFilterParsing(string filterJson)
        {
            try
            {
                AjouteDebugSQL($"TEST FILTRAGE - Paramètre command3 reçu: {filterJson}");
                
                // Test de désérialisation
                dynamic filterObj = JsonConvert.DeserializeObject(filterJson);
                // DeserializeObject without a target type yields a JArray, JObject or JValue, so
                // the type name logged here shows which JSON shape arrived.
                string filterType = filterObj?.GetType()?.FullName ?? "null";
                AjouteDebugSQL($"TEST FILTRAGE - Type d'objet désérialisé: {filterType}");
                
                // Vérification du format du filtre
                bool isArray = filterObj is Newtonsoft.Json.Linq.JArray;
                AjouteDebugSQL($"TEST FILTRAGE - Est un JArray: {isArray}");
                
                // The check is on the non-generic IList that JArray implements through JContainer,
                // the same test ConvertFilterToSql uses, so both classify the input alike.
                if (filterObj is IList)
                {
                    IList filterArray = filterObj as IList;
                    AjouteDebugSQL($"TEST FILTRAGE - Nombre d'éléments: {filterArray.Count}");
                    
                    // Vérifier si c'est un tableau à 3 éléments (structure du filtre)
                    if (filterArray.Count == 3)
                    {
                        // Cas 1: [[filtre1], opérateur, filtre2] - C'est le cas des tableaux avec tableau imbriqué
                        if (filterArray[0] is IList)
                        {
                            // Only this nested shape is converted. Simple filters and longer lists
                            // are just logged, and the method then returns null.
                            AjouteDebugSQL("TEST FILTRAGE - Structure détectée: [[filtre1], opérateur, filtre2]");
                            AjouteDebugSQL("TEST FILTRAGE - Il s'agit d'un filtre complexe imbriqué");
                            
                            // Créer une commande SQL vide pour test
                            SqlCommand testCommand = new SqlCommand();
                            // The connection is never opened here. The command only has to collect
                            // the parameters that the conversion adds, so the generated SQL can be
                            // logged.
                            testCommand.Connection = new SqlConnection(myConnectionStringRead);
                            
                            // Tester la conversion SQL
                            string sqlFilter = ConvertFilterToSql(filterObj, testCommand);
                            AjouteDebugSQL($"TEST FILTRAGE - Filtre SQL généré: {sqlFilter ?? "null"}");
                            
                            return sqlFilter;
                        }
                        // Cas 2: ["champ", "opérateur", valeur] - C'est un filtre simple
                        else
                        {
                            // Elements are JTokens, so ToString gives their JSON text. The value
                            // is kept as a token and not converted.
                            string field = filterArray[0]?.ToString();
                            string op = filterArray[1]?.ToString();
                            object value = filterArray[2];
                            
                            AjouteDebugSQL($"TEST FILTRAGE - Filtre simple détecté: champ={field}, op={op}, valeur={value}");
                        }
                    }
                    else if (filterArray.Count > 3)
                    {
                        // Ce format pourrait être un filtre complexe mal structuré ou un tableau invalide
                        AjouteDebugSQL("TEST FILTRAGE - Structure avec plus de 3 éléments");
                    }
                }
                // Null is returned for every shape except the nested three-element one, and also
                // when an exception is caught.
                return null;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TEST FILTRAGE - Exception: " + ex.Message);
                AjouteDebugSQL("TEST FILTRAGE - StackTrace: " + ex.StackTrace);
                return null;
            }
        }
        #endregion

        #region Méthodes helpers pour le filtrage SQL
        /// <summary>
        /// Convertit un objet JSON de filtre en condition SQL paramétrée
        /// </summary>
        /// <param name="filterObj">Objet représentant les filtres au format JSON</param>
        /// <param name="command">Commande SQL où ajouter les paramètres</param>
        /// <param name="depth">Profondeur d'imbrication actuelle</param>
        /// <returns>Condition SQL correspondante aux filtres</returns>
        private string ConvertFilterToSql(dynamic filterObj, SqlCommand command, int depth = 0)
        {
            // Every failure below is logged and turned into an empty string. Callers treat "" as
            // "no condition", never as an error.
            try 
            {
                // Limite de profondeur pour éviter les erreurs de mémoire/pile
                if (depth > 10)
                {
                    // Past depth 10 the branch yields "", and ProcessComplexFilter skips empty
                    // sub-filters, so an over-deep subtree silently drops out of its parent rather
                    // than failing the whole filter.
                    AjouteDebugSQL("MAX_DEPTH dépassée dans ConvertFilterToSql");
                    return "";
                }
                
                if (filterObj == null) 
                {
                    AjouteDebugSQL("filterObj est null dans ConvertFilterToSql");
                    return "";
                }
                
                // Affiche le filtre pour débogage
                try {
                    // Serialization is only for the log. Its failure must not stop the conversion,
                    // hence the separate try.
                    string filterJson = JsonConvert.SerializeObject(filterObj);
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Contenu: {filterJson}");
                }
                catch(Exception ex) {
                    AjouteDebugSQL("ConvertFilterToSql - Erreur de sérialisation: " + ex.Message);
                }
                
                // Récupère le type d'objet
                string filterType = filterObj.GetType().FullName;
                AjouteDebugSQL($"ConvertFilterToSql - Type de filterObj: {filterType}");
                
                // Vérifie si c'est un tableau ou une liste
                bool isArrayOrList = filterObj is IList;
                int listCount = 0;
                IList filters = null;
                
                // Si c'est un tableau ou une liste, convertit en liste
                if (isArrayOrList)
                {
                    filters = filterObj as IList;
                    listCount = filters.Count;
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre de type IList avec {listCount} éléments");
                }
                else
                {
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre n'est pas de type IList");
                    // Objects and bare scalars produce no condition. Only arrays carry filter
                    // structure.
                    return ""; // Si ce n'est pas une liste, retourne une chaîne vide
                }
                
                bool firstElementIsList = false;
                if (listCount > 0)
                {
                    try
                    {
                        // These two flags are computed once and only consulted by case 4. Case 3
                        // re-tests the second element itself.
                        firstElementIsList = filters[0] is IList;
                        string elementType = filters[0]?.GetType()?.FullName ?? "null";
                        AjouteDebugSQL($"ConvertFilterToSql - Premier élément est de type: {elementType}, Est tableau: {firstElementIsList}");
                    }
                    catch(Exception ex) {
                        AjouteDebugSQL("ConvertFilterToSql - Erreur lors de la vérification du premier élément: " + ex.Message);
                    }
                }
                
                bool secondElementIsOperator = false;
                if (listCount > 1)
                {
                    try
                    {
                        // IsStringValue runs first, so a numeric or null token at position 1 is
                        // never taken as an operator.
                        secondElementIsOperator = IsStringValue(filters[1]) && IsConditionOperator(filters[1].ToString());
                        AjouteDebugSQL($"ConvertFilterToSql - Second élément est un opérateur: {secondElementIsOperator}");
                        
                        if (secondElementIsOperator)
                        {
                            AjouteDebugSQL($"ConvertFilterToSql - Opérateur: {filters[1]}");
                        }
                    }
                    catch(Exception ex) {
                        AjouteDebugSQL("ConvertFilterToSql - Erreur lors de la vérification du second élément: " + ex.Message);
                    }
                }
                
                // Cas 1: C'est un filtre simple ["champ","opérateur",valeur] ou ["champ", "operator", "value"]
                if (listCount == 3 && IsStringValue(filters[0]) && IsStringValue(filters[1]) && 
                    !IsConditionOperator(filters[0].ToString()) && !IsConditionOperator(filters[1].ToString()))
                {
                    // Case 1 must be tested before case 3. Both need three elements, but case 1
                    // excludes "and"/"or" at positions 0 and 1, so ["Nom","=","x"] is simple while
                    // [f1,"or",f2] falls through. The value may be any token type, e.g.
                    // ["Age",">",5].
                    AjouteDebugSQL("ConvertFilterToSql - Cas 1: Filtre simple détecté");
                    string field = filters[0].ToString();
                    string op = filters[1].ToString();
                    object value = filters[2];
                    
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre simple: {field} {op} {value}");
                    
                    // Process directement le filtre simple
                    return ProcessSimpleFilter(field, op, value, command);
                }
                
                // Cas 2: C'est un filtre standard avec format nouveau ["and",[filtre1],[filtre2]]
                if (listCount >= 2 && IsStringValue(filters[0]) && IsConditionOperator(filters[0].ToString()))
                {
                    // Operator first, for example ["and",f1,f2,f3]. The list is passed as is,
                    // because ProcessComplexFilter skips index 0. Matching ignores case, and the
                    // condition is lowercased before use.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 2: Filtre complexe standard détecté");
                    // Ce format est déjà supporté directement par le ProcessComplexFilter
                    string condition = filters[0].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre complexe standard: {condition}");
                    
                    // Utilise directement le format standard
                    return ProcessComplexFilter(filters, condition, command, depth);
                }
                
                // Cas 3: C'est un format [filtre1, "and", filtre2] avec l'opérateur en deuxième position
                if (listCount == 3 && IsStringValue(filters[1]) && IsConditionOperator(filters[1].ToString()))
                {
                    // Infix form with one operator. It is reordered to [op, left, right] so
                    // ProcessComplexFilter can read the operands from index 1 on. Either operand
                    // may itself be a simple filter or a nested group.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 3: Filtre complexe alternatif détecté");
                    // Format imbriqué à 3 éléments [[filtre1], "and", filtre2]
                    string condition = filters[1].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre complexe alternatif: {condition}");
                    
                    // Convertit en format standard
                    List<object> normalizedFilter = new List<object> { condition, filters[0], filters[2] };
                    AjouteDebugSQL($"ConvertFilterToSql - Format standard créé: {JsonConvert.SerializeObject(normalizedFilter)}");
                    
                    return ProcessComplexFilter(normalizedFilter, condition, command, depth);
                }
                
                // Cas 4: Format imbriqué spécial avec tableau en premier élément
                if (listCount == 3 && firstElementIsList && secondElementIsOperator)
                {
                    AjouteDebugSQL("ConvertFilterToSql - Cas 4: Filtre imbriqué détecté");
                    // Le premier élément est un tableau (le sous-filtre), le deuxième est l'opérateur, le troisième est le filtre additionnel
                    string condition = filters[1].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre imbriqué avec premier élément = tableau: {condition}");
                    
                    // Convertit en format standard
                    List<object> normalizedFilter = new List<object> { condition, filters[0], filters[2] };
                    AjouteDebugSQL($"ConvertFilterToSql - Format standard créé: {JsonConvert.SerializeObject(normalizedFilter)}");
                    
                    // Exécution directe du filtre imbriqué
                    try 
                    {
                        string result = ProcessComplexFilter(normalizedFilter, condition, command, depth);
                        AjouteDebugSQL($"ConvertFilterToSql - Résultat du filtre imbriqué: {result}");
                        return result;
                    }
                    catch(Exception ex) 
                    {
                        AjouteDebugSQL($"ConvertFilterToSql - Exception dans ProcessComplexFilter: {ex.Message}");
                        return "";
                    }
                }
                
                // Cas 5: Filtre avec plusieurs opérateurs (par exemple [filtre1, "and", filtre2, "or", filtre3])
                if (isArrayOrList && listCount >= 3 && listCount % 2 == 1)
                {
                    // Vérifie si tous les éléments impairs sont des opérateurs
                    bool allOperatorsAtOddPositions = true;
                    // Odd positions must all be "and"/"or". An odd count guarantees the list
                    // starts and ends with an operand, e.g. 5 elements give operands at 0, 2, 4
                    // and operators at 1, 3.
                    for (int i = 1; i < listCount; i += 2)
                    {
                        if (!IsStringValue(filters[i]) || !IsConditionOperator(filters[i].ToString()))
                        {
                            allOperatorsAtOddPositions = false;
                            break;
                        }
                    }
                    
                    if (allOperatorsAtOddPositions)
                    {
                        AjouteDebugSQL("ConvertFilterToSql - Cas 5: Filtre à opérateurs multiples détecté");
                        // Standardiser en utilisant le premier opérateur comme condition pour tous les filtres
                        string condition = filters[1].ToString().ToLowerInvariant();
                        
                        // Créer un nouveau filtre standard
                        var normalizedFilter = new List<object>();
                        // The first operator goes at index 0 and the operands follow, which is the
                        // layout ProcessComplexFilter expects.
                        normalizedFilter.Add(condition);
                        
                        // Ajouter tous les filtres (les éléments en position paire: 0, 2, 4, ...)
                        for (int i = 0; i < listCount; i += 2)
                        {
                            normalizedFilter.Add(filters[i]);
                        }
                        
                        // Vérifier si tous les opérateurs sont identiques
                        bool allOperatorsIdentical = true;
                        // Starts at 3 because the operator at 1 is already the reference
                        // condition.
                        for (int i = 3; i < listCount; i += 2)
                        {
                            if (filters[i].ToString().ToLowerInvariant() != condition)
                            {
                                allOperatorsIdentical = false;
                                break;
                            }
                        }
                        
                        // Si tous les opérateurs sont identiques
                        if (allOperatorsIdentical)
                        {
                            AjouteDebugSQL($"ConvertFilterToSql - Tous les opérateurs sont '{condition}'");
                            AjouteDebugSQL($"ConvertFilterToSql - Format standard créé avec {normalizedFilter.Count - 1} filtres");
                            // Example: [a,"or",b,"or",c] becomes ["or",a,b,c], which gives 3
                            // sub-filters joined by OR.
                            return ProcessComplexFilter(normalizedFilter, condition, command, depth);
                        }
                        else // Si les opérateurs sont différents, traiter séquentiellement
                        {
                            // Mixed operators are folded left to right. [a,"and",b,"or",c] first
                            // combines a and b, then combines that result with c, so grouping
                            // follows reading order, not SQL's AND-before-OR precedence.
                            AjouteDebugSQL("ConvertFilterToSql - Opérateurs différents, traitement par paires");
                            // The accumulator starts as the raw first operand token. After each
                            // step it holds what ProcessPairFilter returned, which becomes the
                            // left operand of the next pair.
                            object result = filters[0];
                            
                            // Traiter chaque paire d'opérateur et de filtre séparément
                            for (int i = 1; i < listCount; i += 2)
                            {
                                // With an odd count this always holds. The guard only protects the
                                // i+1 access.
                                if (i + 1 < listCount) // Vérifier qu'on a bien un filtre après l'opérateur
                                {
                                    string op = filters[i].ToString().ToLowerInvariant();
                                    var pairFilter = new List<object> { op, result, filters[i+1] };
                                    
                                    result = ProcessPairFilter(pairFilter, op, command, depth);
                                }
                            }
                            
                            // ToString is applied to whatever the last ProcessPairFilter call
                            // returned.
                            return result.ToString();
                        }
                    }
                }
                
                // Si aucun format reconnu
                AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Aucun format de filtre reconnu");
                // Unrecognised shapes include even-length lists and arrays of plain filters with
                // no operator between them. The parent then skips them as empty.
                return "";
            }
            catch (Exception ex)
            {
                AjouteDebugSQL($"Exception dans ConvertFilterToSql: {ex.Message}");
                AjouteDebugSQL($"StackTrace: {ex.StackTrace}");
                return "";
            }
        }
        
        /// <summary>
        /// Vérifie si un objet est de type chaîne ou JValue de type chaîne
        /// </summary>
        /// <param name="value">Valeur à vérifier</param>
        /// <returns>True si c'est une chaîne</returns>
        private bool IsStringValue(object value)
        {
            if (value == null) 
            {
                AjouteDebugSQL("IsStringValue - la valeur est null");
                // Null is not a string, so a null field name or operator can never match case 1, 2
                // or 3.
                return false;
            }
            
            if (value is string)
            {
                AjouteDebugSQL($"IsStringValue - la valeur est une chaîne: {value}");
                return true;
            }
            
            if (value is Newtonsoft.Json.Linq.JValue)
            {
                var jValue = value as Newtonsoft.Json.Linq.JValue;
                // Only JSON string tokens count. Numbers, booleans and JSON null in a JValue
                // return false.
                bool isString = jValue.Type == Newtonsoft.Json.Linq.JTokenType.String;
                AjouteDebugSQL($"IsStringValue - la valeur est un JValue de type {jValue.Type}, est chaîne: {isString}");
                return isString;
            }
            
            AjouteDebugSQL($"IsStringValue - la valeur est de type {value.GetType().FullName}, pas une chaîne");
            return false;
        }
        
        /// <summary>
        /// Vérifie si une chaîne est un opérateur de condition ("and", "or")
        /// </summary>
        /// <param name="value">Chaîne à vérifier</param>
        /// <returns>True si c'est un opérateur de condition</returns>
        private bool IsConditionOperator(string value)
        {
            // Empty or whitespace-only text is rejected before lowercasing, so it is never an
            // operator.
            if (string.IsNullOrWhiteSpace(value))
            {
                AjouteDebugSQL("IsConditionOperator - la valeur est null ou vide");
                return false;
            }
            
            string lowerValue = value.ToLowerInvariant();
            // Comparison ignores case, so "AND", "Or" and "and" are all operators. Nothing else is
            // accepted, so "not" or "&&" never start a group.
            bool isOperator = lowerValue == "and" || lowerValue == "or";
            AjouteDebugSQL($"IsConditionOperator - la valeur est '{value}', est opérateur: {isOperator}");
            
            return isOperator;
        }
        
        /// <summary>
        /// Traite un filtre complexe avec des conditions imbriquées
        /// </summary>
        /// <param name="filters">Liste des filtres à traiter</param>
        /// <param name="condition">Condition logique (and, or)</param>
        /// <param name="command">Commande SQL où ajouter les paramètres</param>
        /// <param name="depth">Profondeur d'imbrication actuelle</param>
        /// <returns>Condition SQL générée</returns>
        private string ProcessComplexFilter(IList filters, string condition, SqlCommand command, int depth)
        {
            AjouteDebugSQL($"ProcessComplexFilter - Début avec condition={condition}, depth={depth}");
            // Any condition other than "and" yields OR. Callers only pass values that passed
            // IsConditionOperator, which limits it to and/or.
            string sqlOperator = string.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";
            List<string> conditions = new List<string>();
            
            // On commence à l'indice 1 (après l'opérateur)
            int maxFilters = Math.Min(filters.Count - 1, 50); // Limite de 50 sous-filtres
            AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Traitement de {maxFilters} sous-filtres");
            
            // The loop is inclusive because operands sit at indexes 1 to maxFilters.
            for (int i = 1; i <= maxFilters; i++)
            {
                try
                {
                    AjouteDebugSQL($"ProcessComplexFilter - Traitement du sous-filtre {i}");
                    
                    // Appel récursif pour chaque sous-filtre avec profondeur incrémentée
                    string subFilter = ConvertFilterToSql(filters[i], command, depth + 1);
                    
                    if (!string.IsNullOrEmpty(subFilter))
                    {
                        // Each operand is parenthesised, so nested ORs keep their meaning inside
                        // an AND, e.g. (a) AND (b OR c).
                        conditions.Add($"({subFilter})");
                        AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Sous-filtre {i} ajouté: {subFilter}");
                    }
                    else
                    {
                        AjouteDebugSQL($"ProcessComplexFilter - Sous-filtre {i} vide, ignoré");
                    }
                }
                catch (Exception ex)
                {
                    // One failing operand is logged and skipped. The rest of the group still
                    // builds.
                    AjouteDebugSQL($"ProcessComplexFilter - Exception lors du traitement du sous-filtre {i}: {ex.Message}");
                }
                
                // Vérifier pour éviter trop de paramètres (limite SQL)
                if (command.Parameters.Count > 2000)
                {
                    AjouteDebugSQL("ProcessComplexFilter - Trop de paramètres dans la requête");
                    return "";
                }
            }
            
            // If every operand was empty or skipped, "" tells the caller there is no condition,
            // rather than returning an empty pair of parentheses.
            if (conditions.Count == 0)
            {
                AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Aucun sous-filtre valide");
                return "";
            }
            
            string result = string.Join(sqlOperator, conditions);
            AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Filtre complexe final: {result}");
            return result;
        }
        #endregion
        #endregion
    }
}
