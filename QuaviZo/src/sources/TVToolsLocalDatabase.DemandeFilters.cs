/*
 * Turns a filter given as nested JSON lists into the text of a SQL WHERE condition, writing each
 * step to the debug log through AjouteDebugSQL. TestFilterParsing is the entry point: it
 * deserializes the JSON, inspects its shape, and hands nested filters to ConvertFilterToSql.
 * ConvertFilterToSql sorts each list into one of five shapes and, for AND/OR groups, reorders the
 * list as [condition, filter1, filter2, ...] and passes it to ProcessComplexFilter.
 * ProcessComplexFilter calls ConvertFilterToSql again on each sub-filter with depth + 1 and joins
 * the non-empty results. The same SqlCommand is passed down every level, and ProcessComplexFilter
 * watches its Parameters count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using OperationCanceledException = System.OperationCanceledException;
using System.Web;
using System.Xml;
using System.Linq;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns SQL only when the JSON is a three-element list whose first element is itself a
        /// list, such as [["a","=",1],"and",["b","=",2]]. Every other input, including a plain
        /// [field, op, value] triple, is only logged and gives null.
        /// </summary>
        public string TestFilterParsing(string filterJson)
        {
            try
            {
                AjouteDebugSQL("TEST FILTRAGE - Paramètre command3 reçu: " + filterJson);

                // Essayer de désérialiser avec Newtonsoft.Json
                dynamic filterObj = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(filterJson);
                // Json.NET turns a JSON array into a JArray and a JSON object into a JObject, so
                // this logs which of the two shapes arrived, or "null" when the input deserializes
                // to nothing.
                string objectType = filterObj?.GetType()?.FullName ?? "null";
                AjouteDebugSQL("TEST FILTRAGE - Type d'objet désérialisé: " + objectType);

                // Vérifier si c'est un JArray (utilisé pour les filtres complexes)
                bool isJArray = filterObj is Newtonsoft.Json.Linq.JArray;
                AjouteDebugSQL($"TEST FILTRAGE - Est un JArray: {isJArray}");

                // Afficher le contenu pour le débogage
                if (filterObj is IList)
                {
                    var list = filterObj as IList;
                    AjouteDebugSQL($"TEST FILTRAGE - Nombre d'éléments: {list.Count}");

                    // Only three-element lists are examined further; longer lists are just
                    // reported, and shorter lists fall through to the null return.
                    if (list.Count == 3)
                    {
                        // Cas spécial: Structure [[filtre1], opérateur, filtre2]
                        if (list[0] is IList)
                        {
                            // A new SqlCommand with a connection built from myConnectionStringRead
                            // is handed to the converter, so any parameters the converter adds end
                            // up on this command.
                            AjouteDebugSQL("TEST FILTRAGE - Structure détectée: [[filtre1], opérateur, filtre2]");
                            AjouteDebugSQL("TEST FILTRAGE - Il s'agit d'un filtre complexe imbriqué");

                            // Tenter de traiter ce cas spécial
                            SqlCommand cmd = new SqlCommand();
                            cmd.Connection = new SqlConnection(myConnectionStringRead);

                            string result = ConvertFilterToSql(filterObj, cmd);
                            AjouteDebugSQL("TEST FILTRAGE - Filtre SQL généré: " + (result ?? "null"));
                            return result;
                        }

                        // Les trois éléments sont attendus: [champ, opérateur, valeur]
                        string field = list[0]?.ToString();
                        string op = list[1]?.ToString();
                        object value = list[2];

                        AjouteDebugSQL($"TEST FILTRAGE - Filtre simple détecté: champ={field}, op={op}, valeur={value}");
                    }
                    else if (list.Count > 3)
                    {
                        AjouteDebugSQL("TEST FILTRAGE - Structure avec plus de 3 éléments");
                    }
                }

                // Null is the normal result for every shape except the nested branch above.
                return null;
            }
            catch (Exception ex)
            {
                // Malformed JSON or any other failure is logged with its stack trace and reported
                // as null rather than rethrown.
                AjouteDebugSQL("TEST FILTRAGE - Exception: " + ex.Message);
                AjouteDebugSQL("TEST FILTRAGE - StackTrace: " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns "" for null input, non-list input, unrecognized shapes, nesting deeper than the
        /// limit and any caught exception, so callers can treat an empty string as "no condition".
        /// The checks run in a fixed order, and the first shape that matches decides how the list
        /// is handled.
        /// </summary>
        private string ConvertFilterToSql(dynamic filterObj, SqlCommand command, int depth = 0)
        {
            try
            {
                // Protection contre la récursion infinie
                if (depth > 10)
                {
                    // The top call runs at depth 0, so levels 0 through 10 are converted and an
                    // eleventh nested level gives "".
                    AjouteDebugSQL("MAX_DEPTH dépassée dans ConvertFilterToSql");
                    return "";
                }

                // Protection contre un filtre null
                if (filterObj == null)
                {
                    AjouteDebugSQL("filterObj est null dans ConvertFilterToSql");
                    return "";
                }

                // Information de debug pour le filtre original
                string filterObjString = "";
                // Logging the serialized filter has its own try block so that a filter that can't
                // be serialized still goes on to be converted.
                try
                {
                    filterObjString = Newtonsoft.Json.JsonConvert.SerializeObject(filterObj);
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Contenu: {filterObjString}");
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"ConvertFilterToSql - Erreur de sérialisation: {ex.Message}");
                }

                // Vérifier le type du filtre
                string filterType = filterObj?.GetType()?.FullName ?? "null";
                AjouteDebugSQL($"ConvertFilterToSql - Type de filterObj: {filterType}");

                // Vérifier si c'est un tableau
                bool isArray = filterObj is IList;
                int count = 0;
                IList list = null;

                // Only list-like values (JArray or List<object>) can describe a filter; a scalar
                // or a JObject stops here with "".
                if (isArray)
                {
                    list = filterObj as IList;
                    count = list.Count;
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre de type IList avec {count} éléments");
                }
                else
                {
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre n'est pas de type IList");
                    return ""; // Ce n'est pas un format valide
                }

                // Vérifier la structure spécifique [[file], operator, [file2]]
                bool firstElementIsArray = false;
                if (count > 0)
                {
                    // Essayer une vérification différente qui fonctionne avec JArray
                    try
                    {
                        // This flag is only used by the nested-filter check (case 4) further down.
                        firstElementIsArray = list[0] is IList;

                        // Afficher des informations détaillées pour le débogage
                        string firstType = list[0]?.GetType()?.FullName ?? "null";
                        AjouteDebugSQL($"ConvertFilterToSql - Premier élément est de type: {firstType}, Est tableau: {firstElementIsArray}");
                    }
                    catch (Exception ex)
                    {
                        AjouteDebugSQL($"ConvertFilterToSql - Erreur lors de la vérification du premier élément: {ex.Message}");
                    }
                }

                // The flag is true only for a string "and" or "or" in position 1, in any letter
                // case.
                bool secondElementIsOperator = false;
                if (count > 1)
                {
                    try
                    {
                        // Pour les opérateurs comme "and"/"or" qui sont des chaînes
                        secondElementIsOperator = IsStringValue(list[1]) && IsConditionOperator(list[1].ToString());
                        AjouteDebugSQL($"ConvertFilterToSql - Second élément est un opérateur: {secondElementIsOperator}");

                        if (secondElementIsOperator)
                        {
                            AjouteDebugSQL($"ConvertFilterToSql - Opérateur: {list[1]}");
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebugSQL($"ConvertFilterToSql - Erreur lors de la vérification du second élément: {ex.Message}");
                    }
                }

                // 1. Format simple [champ, opérateur, valeur] (3 éléments) où les deux premiers sont des strings
                // Cas spécial 1: filtre simple avec 3 éléments en format [champ, opérateur, valeur]
                if (count == 3 && IsStringValue(list[0]) && IsStringValue(list[1]) &&
                    !IsConditionOperator(list[0].ToString()) && !IsConditionOperator(list[1].ToString()))
                {
                    // Example: ["name","=","x"] has two leading strings and neither is and/or, so
                    // it goes to ProcessSimpleFilter with field "name", op "=" and the raw third
                    // element as value.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 1: Filtre simple détecté");
                    string field = list[0].ToString();
                    string op = list[1].ToString();
                    object value = list[2];

                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre simple: {field} {op} {value}");
                    return ProcessSimpleFilter(field, op, value, command);
                }

                // Cas spécial 2: filtre composé standard [condition, filtre1, filtre2]
                if (count >= 2 && IsStringValue(list[0]) && IsConditionOperator(list[0].ToString()))
                {
                    // Example: ["OR", f1, f2, f3] matches here because the first element is an
                    // operator; the condition is lowercased to "or", and the list is passed on
                    // unchanged with its sub-filters at indices 1 onward.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 2: Filtre complexe standard détecté");
                    string condition = list[0].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre complexe standard: {condition}");
                    return ProcessComplexFilter(list, condition, command, depth);
                }

                // Cas spécial 3: format [filtre1, "and", filtre2] (format utilisé dans DevExtreme)
                if (count == 3 && IsStringValue(list[1]) && IsConditionOperator(list[1].ToString()))
                {
                    // Example: [f1, "and", f2] is rebuilt as ["and", f1, f2], the layout
                    // ProcessComplexFilter expects, with the operator at index 0.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 3: Filtre complexe alternatif détecté");
                    string condition = list[1].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre complexe alternatif: {condition}");

                    // Réorganiser en format standard [condition, filtre1, filtre2]
                    List<object> reorderedFilter = new List<object> { condition, list[0], list[2] };
                    AjouteDebugSQL("ConvertFilterToSql - Format standard créé: " + Newtonsoft.Json.JsonConvert.SerializeObject(reorderedFilter));

                    return ProcessComplexFilter(reorderedFilter, condition, command, depth);
                }

                // Cas spécial 4: format [[filtre1], "and", filtre2]
                if (count == 3 && firstElementIsArray && secondElementIsOperator)
                {
                    // This branch has its own try block, so a failure inside ProcessComplexFilter
                    // gives "" here instead of reaching the outer handler.
                    AjouteDebugSQL("ConvertFilterToSql - Cas 4: Filtre imbriqué détecté");
                    string condition = list[1].ToString().ToLowerInvariant();
                    AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Filtre imbriqué avec premier élément = tableau: {condition}");

                    // Réorganiser en format standard [condition, filtre1, filtre2]
                    List<object> reorderedFilter = new List<object> { condition, list[0], list[2] };
                    AjouteDebugSQL("ConvertFilterToSql - Format standard créé: " + Newtonsoft.Json.JsonConvert.SerializeObject(reorderedFilter));

                    try
                    {
                        string result = ProcessComplexFilter(reorderedFilter, condition, command, depth);
                        AjouteDebugSQL("ConvertFilterToSql - Résultat du filtre imbriqué: " + result);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        AjouteDebugSQL($"ConvertFilterToSql - Exception dans ProcessComplexFilter: {ex.Message}");
                        return ""; // Retourner une chaîne vide en cas d'erreur pour ne pas échouer complètement
                    }
                }

                // Cas spécial 5: format [filtre1, "and", filtre2, "and", filtre3, ...] (chaîne d'opérateurs)
                // Détecter les chaînes d'opérateurs alternant entre filtres et opérateurs (indices pairs = filtres, impairs = opérateurs)
                if (isArray && count >= 3 && count % 2 == 1)
                {
                    // Every odd index must be an and/or string. For [f1,"and",f2,"or",f3] the
                    // indices checked are 1 and 3. A three-element list with an operator in
                    // position 1 is already taken by case 3, so this branch in effect handles five
                    // or more elements.
                    bool isAlternatingPattern = true;
                    for (int i = 1; i < count; i += 2)
                    {
                        if (!IsStringValue(list[i]) || !IsConditionOperator(list[i].ToString()))
                        {
                            isAlternatingPattern = false;
                            break;
                        }
                    }

                    if (isAlternatingPattern)
                    {
                        AjouteDebugSQL("ConvertFilterToSql - Cas 5: Filtre à opérateurs multiples détecté");
                        string condition = list[1].ToString().ToLowerInvariant();

                        // Reconstruire une structure au format standard
                        List<object> filters = new List<object>();
                        // The first operator becomes the group's condition, and the filters at
                        // even indices 0, 2, 4, ... follow it in their original order.
                        filters.Add(condition);

                        // Conserver tous les filtres dans l'ordre original
                        for (int i = 0; i < count; i += 2)
                        {
                            filters.Add(list[i]);
                        }

                        // Vérifier si tous les opérateurs sont identiques
                        bool sameOperator = true;
                        // Index 1 already set the condition, so the comparison starts at index 3
                        // and stops at the first operator that differs.
                        for (int i = 3; i < count; i += 2)
                        {
                            if (list[i].ToString().ToLowerInvariant() != condition)
                            {
                                sameOperator = false;
                                break;
                            }
                        }

                        if (sameOperator)
                        {
                            AjouteDebugSQL("ConvertFilterToSql - Tous les opérateurs sont '" + condition + "'");
                            AjouteDebugSQL($"ConvertFilterToSql - Format standard créé avec {filters.Count - 1} filtres");
                            return ProcessComplexFilter(filters, condition, command, depth);
                        }
                        else
                        {
                            // Si les opérateurs sont différents, traiter séquentiellement
                            AjouteDebugSQL("ConvertFilterToSql - Opérateurs différents, traitement par paires");
                            // Mixed operators are folded from left to right. For
                            // [f1,"and",f2,"or",f3], the first pass builds ["and", f1, f2] and the
                            // second builds ["or", previous result, f3], each through
                            // ProcessPairFilter.
                            object result = list[0];  // Commencer avec le premier filtre

                            // Traiter chaque paire (opérateur, filtre) depuis le deuxième élément
                            for (int i = 1; i < count; i += 2)
                            {
                                if (i + 1 < count)
                                {
                                    string op = list[i].ToString().ToLowerInvariant();
                                    List<object> pairFilter = new List<object> { op, result, list[i+1] };
                                    result = ProcessPairFilter(pairFilter, op, command, depth);
                                }
                            }

                            // The result of the last ProcessPairFilter call is returned as text.
                            return result.ToString();
                        }
                    }
                }

                // Si aucun format reconnu, retourner une chaîne vide
                AjouteDebugSQL($"ConvertFilterToSql [Profondeur {depth}] - Aucun format de filtre reconnu");
                // Examples that end up here: an empty list, a single-element list, or an
                // even-length list with no leading operator.
                return "";
            }
            catch (Exception ex)
            {
                // Any exception while classifying the filter is logged and the whole filter at
                // this level becomes "".
                AjouteDebugSQL($"Exception dans ConvertFilterToSql: {ex.Message}");
                AjouteDebugSQL($"StackTrace: {ex.StackTrace}");
                return ""; // Retourner une chaîne vide en cas d'erreur pour ne pas échouer complètement
            }
        }

        // Méthode helper pour vérifier si une valeur est un texte
        private bool IsStringValue(object value)
        {
            // Tells apart a native string from a Json.NET token, because elements of a JArray
            // arrive as JValue objects rather than as strings.
            if (value == null)
            {
                AjouteDebugSQL("IsStringValue - la valeur est null");
                return false;
            }

            if (value is string)
            {
                AjouteDebugSQL($"IsStringValue - la valeur est une chaîne: {value}");
                return true;
            }

            // Cas spécial pour JValue de type String
            if (value is Newtonsoft.Json.Linq.JValue)
            {
                var jValue = value as Newtonsoft.Json.Linq.JValue;
                // A JValue holding "and" counts as text, but a JValue holding the number 5 or a
                // null token does not; a nested JArray is not a JValue and falls through to false.
                bool isStr = jValue.Type == Newtonsoft.Json.Linq.JTokenType.String;
                AjouteDebugSQL($"IsStringValue - la valeur est un JValue de type {jValue.Type}, est chaîne: {isStr}");
                return isStr;
            }

            AjouteDebugSQL($"IsStringValue - la valeur est de type {value.GetType().FullName}, pas une chaîne");
            return false;
        }

        // Vérifier si une chaîne est un opérateur de condition
        private bool IsConditionOperator(string value)
        {
            // Null, empty and whitespace-only strings are never operators.
            if (string.IsNullOrWhiteSpace(value))
            {
                AjouteDebugSQL("IsConditionOperator - la valeur est null ou vide");
                return false;
            }
            string lowerValue = value.ToLowerInvariant();
            // The value is lowercased but not trimmed, so "AND" matches and " and" does not.
            bool isOp = (lowerValue == "and" || lowerValue == "or");
            AjouteDebugSQL($"IsConditionOperator - la valeur est '{value}', est opérateur: {isOp}");
            return isOp;
        }

        // Traiter un filtre complexe (AND/OR)
        private string ProcessComplexFilter(IList filters, string condition, SqlCommand command, int depth)
        {
            AjouteDebugSQL($"ProcessComplexFilter - Début avec condition={condition}, depth={depth}");

            // Only "and" in any letter case gives AND; any other condition string is joined with
            // OR.
            string op = string.Equals(condition, "and", StringComparison.OrdinalIgnoreCase) ? " AND " : " OR ";
            List<string> parts = new List<string>();

            // Éviter une boucle infinie en limitant le nombre de sous-filtres
            int maxSubFilters = Math.Min(filters.Count - 1, 50);
            // Index 0 holds the condition, so a list of Count n has n - 1 sub-filters, and at most
            // 50 of them are read. For example, 60 sub-filters give 50, while an empty or
            // one-element list gives no iterations and results in "".
            AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Traitement de {maxSubFilters} sous-filtres");

            for (int i = 1; i <= maxSubFilters; i++)
            {
                try
                {
                    AjouteDebugSQL($"ProcessComplexFilter - Traitement du sous-filtre {i}");
                    // Each sub-filter is converted one level deeper, which is what makes the depth
                    // limit in ConvertFilterToSql stop runaway nesting.
                    string subResult = ConvertFilterToSql(filters[i], command, depth + 1);

                    if (!string.IsNullOrEmpty(subResult))
                    {
                        // Each piece is wrapped in parentheses so that mixing AND and OR across
                        // levels keeps its grouping when joined.
                        parts.Add("(" + subResult + ")");
                        AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Sous-filtre {i} ajouté: {subResult}");
                    }
                    else
                    {
                        AjouteDebugSQL($"ProcessComplexFilter - Sous-filtre {i} vide, ignoré");
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebugSQL($"ProcessComplexFilter - Exception lors du traitement du sous-filtre {i}: {ex.Message}");
                    // Continuer avec le prochain sous-filtre
                }

                // Éviter un trop grand nombre de paramètres
                if (command.Parameters.Count > 2000)
                {
                    // The check runs after every sub-filter; once more than 2000 parameters sit on
                    // the shared command, the pieces built so far are dropped and the whole group
                    // returns "".
                    AjouteDebugSQL("ProcessComplexFilter - Trop de paramètres dans la requête");
                    return ""; // Retourner une chaîne vide si trop de paramètres
                }
            }

            // When every sub-filter was empty, threw or was skipped, the group contributes no
            // condition at all.
            if (parts.Count == 0)
            {
                AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Aucun sous-filtre valide");
                return "";
            }

            // Example: two sub-results "a = @p0" and "b = @p1" with condition "and" give "(a =
            // @p0) AND (b = @p1)".
            string result = string.Join(op, parts);
            AjouteDebugSQL($"ProcessComplexFilter [Profondeur {depth}] - Filtre complexe final: {result}");
            return result;
        }
    }
}
