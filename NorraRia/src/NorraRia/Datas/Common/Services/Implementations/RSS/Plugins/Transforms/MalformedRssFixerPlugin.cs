using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Plugins.Transforms;

/// <summary>
/// Plugin de transformation qui corrige les flux RSS mal formés ou incomplets
/// </summary>
public class MalformedRssFixerPlugin : IRssTransformPlugin
{
    /// <summary>Pattern pour les dates RFC 822 valides</summary>
    private static readonly Regex RFC822_PATTERN = new(
        @"^(Mon|Tue|Wed|Thu|Fri|Sat|Sun),\s\d{1,2}\s(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s\d{4}\s\d{2}:\d{2}:\d{2}\s(UT|GMT|[ECMP][SD]T|[A-IK-Z]|[+-]\d{4})$",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>Formats de date alternatifs couramment trouvés</summary>
    private static readonly string[] COMMON_DATE_FORMATS = new[]
    {
        "yyyy-MM-dd HH:mm:ss",
        "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-ddTHH:mm:ssZ",
        "yyyy-MM-dd",
        "dd/MM/yyyy HH:mm:ss",
        "MM/dd/yyyy HH:mm:ss",
        "dd-MM-yyyy HH:mm:ss",
        "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
        "yyyy-MM-dd'T'HH:mm:ss.fffzzz"
    };

    public string PluginId => "malformed-rss-fixer";
    public string Name => "Malformed RSS Fixer";
    public string Description => "Corrige les problèmes courants dans les flux RSS mal formés (double encodage, dates invalides, champs manquants)";
    public string Version => "1.0.0";
    public int Priority => 200;
    public bool IsEnabled => true;

    /// <inheritdoc/>
    public bool CanTransform(XDocument document, string sourceUrl)
    {
        if (document?.Root == null)
            return false;

        try
        {
            int problemCount = 0;

            // Détecter le double encodage HTML
            var xmlString = document.ToString();
            // Detection works on the serialised XML, where a literal "&lt;" in text appears as
            // "&amp;lt;"; a feed whose text holds escaped markup once is therefore also flagged.
            if (xmlString.Contains("&amp;lt;") || xmlString.Contains("&amp;gt;") || 
                xmlString.Contains("&amp;quot;") || xmlString.Contains("&amp;amp;"))
            {
                problemCount++;
            }

            // Détecter les dates mal formatées
            var dateElements = document.Descendants()
                .Where(e => e.Name.LocalName == "pubDate" || e.Name.LocalName == "lastBuildDate" || e.Name.LocalName == "date")
                .Take(5); // Échantillonner quelques dates

            foreach (var dateElement in dateElements)
            {
                if (!string.IsNullOrWhiteSpace(dateElement.Value) && !IsValidRfc822Date(dateElement.Value))
                {
                    problemCount++;
                    break;
                }
            }

            // Détecter les champs requis manquants dans le channel
            var channel = document.Root.Element("channel");
            if (channel != null)
            {
                if (string.IsNullOrWhiteSpace(channel.Element("title")?.Value))
                    problemCount++;
                    
                if (string.IsNullOrWhiteSpace(channel.Element("link")?.Value))
                    problemCount++;
                    
                if (string.IsNullOrWhiteSpace(channel.Element("description")?.Value))
                    problemCount++;
            }

            // Détecter les items sans titre ou description
            var incompleteItems = document.Descendants("item")
                .Where(item => string.IsNullOrWhiteSpace(item.Element("title")?.Value) ||
                               string.IsNullOrWhiteSpace(item.Element("description")?.Value))
                .Take(1);
            if (incompleteItems.Any())
            {
                problemCount++;
            }

            // A single detected problem is enough; the count is never used beyond this test.
            return problemCount > 0;
        }
        catch
        {
            // Any exception during detection makes the plugin run rather than be skipped.
            return true; // En cas d'erreur d'analyse, on suppose qu'elle peut être corrigée
        }
    }

    /// <inheritdoc/>
    public async Task<RssTransformResult> TransformAsync(XDocument document, RssTransformContext context)
    {
        var stopwatch = Stopwatch.StartNew();
        var fixesApplied = 0;
        var warnings = new List<string>();

        try
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            // Works on a deep copy so the caller's document is left untouched if a later step
            // throws.
            var fixedDocument = new XDocument(document);

            // Correction 1: Ajouter les éléments requis manquants au channel
            fixesApplied += FixChannelRequiredFields(fixedDocument, warnings);

            // Correction 2: Corriger le double encodage HTML 
            fixesApplied += FixDoubleEncodedHtml(fixedDocument, warnings);

            // Correction 3: Corriger les dates invalides
            fixesApplied += FixInvalidDates(fixedDocument, warnings);

            // Correction 4: Corriger les items incomplets
            fixesApplied += FixIncompleteItems(fixedDocument, warnings);

            // Correction 5: Corriger les URLs relatives
            fixesApplied += FixRelativeUrls(fixedDocument, context.SourceUrl, warnings);

            // Correction 6: Nettoyer les espaces superflus
            fixesApplied += CleanWhitespace(fixedDocument, warnings);

            var result = RssTransformResult.CreateSuccess(fixedDocument, null);
            result.TransformDurationMs = stopwatch.ElapsedMilliseconds;
            result.Metadata["fixesApplied"] = fixesApplied;
            // Counts warning lines, not problems: each fix step adds at most one summary line,
            // plus one line per date replaced by the current time.
            result.Metadata["problemsDetected"] = warnings.Count;
            result.Warnings = warnings;

            context.Logger?.LogInformation("RSS mal formé corrigé: {Fixes} corrections appliquées en {Duration}ms pour {Url}", 
                fixesApplied, stopwatch.ElapsedMilliseconds, context.SourceUrl);

            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation must reach the caller; the general catch below would otherwise turn it
            // into a failure result.
            throw; // Re-lancer les annulations telles quelles
        }
        catch (Exception ex)
        {
            context.Logger?.LogError(ex, "Erreur lors de la correction du RSS mal formé");
            return RssTransformResult.CreateFailure($"Erreur de correction: {ex.Message}");
        }
    }

    /// <summary>
    /// Corrige les champs requis manquants dans le channel
    /// </summary>
    private int FixChannelRequiredFields(XDocument document, List<string> warnings)
    {
        int fixes = 0;
        var channel = document.Root?.Element("channel");
        if (channel == null) return fixes;

        // Ajouter un titre par défaut si manquant
        if (string.IsNullOrWhiteSpace(channel.Element("title")?.Value))
        {
            // Added at the end of the channel rather than replacing an empty existing title, so an
            // empty title element can remain ahead of it.
            channel.Add(new XElement("title", "Sans titre"));
            warnings.Add("Titre du channel manquant - ajouté 'Sans titre'");
            fixes++;
        }

        // Ajouter un lien par défaut si manquant
        if (string.IsNullOrWhiteSpace(channel.Element("link")?.Value))
        {
            // Matches any child named "link" in any namespace that carries an href attribute, such
            // as an Atom link inside the channel.
            var link = channel.Elements()
                .Where(e => e.Name.LocalName == "link" && e.Attribute("href") != null)
                .Select(e => e.Attribute("href")?.Value)
                .Where(l => !string.IsNullOrWhiteSpace(l))
                .FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(link))
            {
                channel.Add(new XElement("link", link));
            }
            else
            {
                // Only reached when no href link exists; the warning text is the same either way.
                channel.Add(new XElement("link", "http://example.com"));
            }
            warnings.Add("Lien du channel manquant - ajouté valeur par défaut");
            fixes++;
        }

        // Ajouter une description par défaut si manquante
        if (string.IsNullOrWhiteSpace(channel.Element("description")?.Value))
        {
            // Reads the title after the title step above, so a missing title yields "Flux RSS:
            // Sans titre". Element("title") returns the first title, which may be an empty
            // original rather than the one just added.
            var title = channel.Element("title")?.Value ?? "Sans titre";
            channel.Add(new XElement("description", $"Flux RSS: {title}"));
            warnings.Add("Description du channel manquante - générée depuis le titre");
            fixes++;
        }

        return fixes;
    }

    /// <summary>
    /// Corrige le double encodage HTML
    /// </summary>
    private int FixDoubleEncodedHtml(XDocument document, List<string> warnings)
    {
        int fixes = 0;
        // Only leaf elements are considered, so text mixed in beside child elements is never
        // decoded. A value that already holds markup is HTML encoded once, and its entities are
        // its own text, so it is left as it is. The list is materialised first because the loop
        // replaces child nodes.
        var elementsToFix = document.Descendants()
            .Where(e => !e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && !e.Value.Contains('<'))
            .ToList();

        foreach (var element in elementsToFix)
        {
            var originalValue = element.Value;
            var fixedValue = originalValue;

            // Décoder plusieurs fois jusqu'à stabilisation
            int maxIterations = 3;
            int iterations = 0;
            string previousValue;

            do
            {
                previousValue = fixedValue;
                // A single HtmlDecode per pass; at most three passes, so a value encoded four or
                // more times stays partly encoded. Example: "&amp;amp;lt;b&amp;amp;gt;" becomes
                // "&amp;lt;b&amp;gt;", then "&lt;b&gt;", then "<b>".
                fixedValue = WebUtility.HtmlDecode(fixedValue);
                iterations++;
            } while (fixedValue != previousValue && iterations < maxIterations);

            // Any change counts as one fix, including ordinary single-encoded entities such as
            // "&amp;" in plain text, not only double encoding.
            if (fixedValue != originalValue)
            {
                // Déterminer si c'est du contenu HTML qui doit être en CDATA
                if (fixedValue.Contains("<") && fixedValue.Contains(">"))
                {
                    // Remplacer par un CDATA pour préserver le HTML
                    element.ReplaceNodes(new XCData(fixedValue));
                }
                else
                {
                    element.Value = fixedValue;
                }
                fixes++;
            }
        }

        if (fixes > 0)
        {
            warnings.Add($"Corrigé {fixes} éléments avec double encodage HTML");
        }

        return fixes;
    }

    /// <summary>
    /// Corrige les dates mal formatées
    /// </summary>
    private int FixInvalidDates(XDocument document, List<string> warnings)
    {
        int fixes = 0;
        var dateElements = document.Descendants()
            .Where(e => e.Name.LocalName == "pubDate" || e.Name.LocalName == "lastBuildDate" || e.Name.LocalName == "date")
            .ToList();

        foreach (var dateElement in dateElements)
        {
            if (string.IsNullOrWhiteSpace(dateElement.Value))
                continue;

            if (!IsValidRfc822Date(dateElement.Value))
            {
                var fixedDate = TryParseAndConvertToRfc822(dateElement.Value);
                if (!string.IsNullOrEmpty(fixedDate))
                {
                    dateElement.Value = fixedDate;
                    fixes++;
                }
                else
                {
                    // Si on ne peut pas corriger, utiliser la date actuelle
                    var invalidDate = dateElement.Value;
                    // Unparseable dates are overwritten with the current time in format "r", so
                    // the original value survives only in the warning text.
                    dateElement.Value = DateTime.UtcNow.ToString("r");
                    warnings.Add($"Date invalide '{invalidDate}' remplacée par la date actuelle");
                    fixes++;
                }
            }
        }

        if (fixes > 0)
        {
            // Counts both converted dates and dates replaced by the current time.
            warnings.Add($"Corrigé {fixes} dates mal formatées");
        }

        return fixes;
    }

    /// <summary>
    /// Corrige les items incomplets
    /// </summary>
    private int FixIncompleteItems(XDocument document, List<string> warnings)
    {
        int fixes = 0;
        var items = document.Descendants("item").ToList();

        foreach (var item in items)
        {
            // Corriger le titre manquant
            if (item.Element("title") == null || string.IsNullOrWhiteSpace(item.Element("title")?.Value))
            {
                var description = item.Element("description")?.Value;
                if (!string.IsNullOrWhiteSpace(description))
                {
                    // Extraire les premiers mots de la description comme titre
                    var titleText = ExtractTitleFromDescription(description);
                    if (item.Element("title") == null)
                    {
                        item.Add(new XElement("title", titleText));
                    }
                    else
                    {
                        item.Element("title")!.Value = titleText;
                    }
                    fixes++;
                }
                else
                {
                    if (item.Element("title") == null)
                    {
                        item.Add(new XElement("title", "Article sans titre"));
                    }
                    else
                    {
                        item.Element("title")!.Value = "Article sans titre";
                    }
                    fixes++;
                }
            }

            // Corriger la description manquante
            if (item.Element("description") == null || string.IsNullOrWhiteSpace(item.Element("description")?.Value))
            {
                // Read after the title step, so an item that had neither title nor description
                // gets "Article sans titre" as its description too.
                var title = item.Element("title")?.Value;
                if (!string.IsNullOrWhiteSpace(title))
                {
                    if (item.Element("description") == null)
                    {
                        item.Add(new XElement("description", new XCData(title)));
                    }
                    else
                    {
                        item.Element("description")!.ReplaceNodes(new XCData(title));
                    }
                    fixes++;
                }
            }

            // Ajouter un GUID si manquant
            if (item.Element("guid") == null && item.Element("link") != null)
            {
                var link = item.Element("link")?.Value;
                if (!string.IsNullOrWhiteSpace(link))
                {
                    item.Add(new XElement("guid", link));
                    fixes++;
                }
            }
        }

        if (fixes > 0)
        {
            warnings.Add($"Complété {fixes} champs manquants dans les items");
        }

        return fixes;
    }

    /// <summary>
    /// Corrige les URLs relatives
    /// </summary>
    private int FixRelativeUrls(XDocument document, string? sourceUrl, List<string> warnings)
    {
        if (string.IsNullOrWhiteSpace(sourceUrl))
            return 0;

        int fixes = 0;
        try
        {
            // A source URL that is not absolute throws here and the outer catch skips the whole
            // step.
            var baseUri = new Uri(sourceUrl);
            var linkElements = document.Descendants()
                .Where(e => e.Name.LocalName == "link" || e.Name.LocalName == "url" || 
                           (e.Name.LocalName == "enclosure" && e.Attribute("url") != null))
                .ToList();

            foreach (var linkElement in linkElements)
            {
                var urlValue = linkElement.Name.LocalName == "enclosure" 
                    ? linkElement.Attribute("url")?.Value 
                    : linkElement.Value;

                if (string.IsNullOrWhiteSpace(urlValue))
                    continue;

                // Vérifier si c'est une URL relative
                if (!Uri.IsWellFormedUriString(urlValue, UriKind.Absolute))
                {
                    try
                    {
                        var absoluteUri = new Uri(baseUri, urlValue);
                        
                        if (linkElement.Name.LocalName == "enclosure")
                        {
                            linkElement.SetAttributeValue("url", absoluteUri.ToString());
                        }
                        else
                        {
                            linkElement.Value = absoluteUri.ToString();
                        }
                        fixes++;
                    }
                    catch
                    {
                        // Ignorer les URLs qu'on ne peut pas corriger
                    }
                }
            }

            if (fixes > 0)
            {
                warnings.Add($"Converti {fixes} URLs relatives en URLs absolues");
            }
        }
        catch
        {
            // En cas d'erreur avec l'URI de base, on ignore la correction
        }

        return fixes;
    }

    /// <summary>
    /// Nettoie les espaces superflus
    /// </summary>
    private int CleanWhitespace(XDocument document, List<string> warnings)
    {
        int fixes = 0;
        var elements = document.Descendants()
            .Where(e => !e.HasElements && !string.IsNullOrEmpty(e.Value))
            .ToList();

        foreach (var element in elements)
        {
            var original = element.Value;
            // Runs after every other step, so values written earlier, including CDATA content from
            // decoding, are trimmed and flattened too. Setting Value replaces a CDATA node with
            // plain text.
            var cleaned = original.Trim();
            
            // Remplacer les séquences d'espaces par un seul espace
            cleaned = Regex.Replace(cleaned, @"\s+", " ");
            
            // Supprimer les caractères de contrôle
            cleaned = Regex.Replace(cleaned, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]", "");

            if (cleaned != original)
            {
                element.Value = cleaned;
                fixes++;
            }
        }

        if (fixes > 0)
        {
            warnings.Add($"Nettoyé les espaces dans {fixes} éléments");
        }

        return fixes;
    }

    /// <summary>
    /// Vérifie si une chaîne de date est au format RFC 822 valide
    /// </summary>
    private bool IsValidRfc822Date(string dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
            return false;

        // Vérifier le pattern RFC 822
        if (RFC822_PATTERN.IsMatch(dateStr))
            return true;

        // Vérifier si c'est parseable par DateTime.TryParseExact avec le format "r"
        if (DateTime.TryParseExact(dateStr, "r", CultureInfo.InvariantCulture, 
            DateTimeStyles.None, out _))
            return true;

        return false;
    }

    /// <summary>
    /// Tente de parser une date avec des formats alternatifs et la convertit en RFC 822
    /// </summary>
    private string? TryParseAndConvertToRfc822(string dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
            return null;

        // Essayer DateTime.TryParse générique
        if (DateTime.TryParse(dateStr, CultureInfo.InvariantCulture, 
            DateTimeStyles.AssumeUniversal, out var parsedDate))
        {
            return parsedDate.ToUniversalTime().ToString("r");
        }

        // Essayer les formats communs
        foreach (var format in COMMON_DATE_FORMATS)
        {
            if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedDate))
            {
                return parsedDate.ToUniversalTime().ToString("r");
            }
        }

        return null;
    }

    /// <summary>
    /// Extrait un titre approximatif depuis une description
    /// </summary>
    private string ExtractTitleFromDescription(string description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return "Article sans titre";

        // Supprimer les balises HTML pour extraire le texte brut
        var plainText = Regex.Replace(description, @"<.*?>", string.Empty);
        plainText = WebUtility.HtmlDecode(plainText);

        // Prendre les premiers mots et les tronquer
        var words = plainText.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        // Keeps at most ten words; joined with single spaces.
        var titleWords = words.Take(10).ToArray();
        
        var title = string.Join(" ", titleWords);
        
        // Limiter la longueur
        if (title.Length > 60)
        {
            // Cut to 57 characters plus "...", giving exactly 60. Example: ten long words
            // totalling 75 characters become 60.
            title = title.Substring(0, 57) + "...";
        }
        else if (titleWords.Length == 10 && words.Length > 10)
        {
            // Ellipsis marks that words were dropped, only when the ten-word result already fits
            // within 60 characters.
            title += "...";
        }

        return string.IsNullOrWhiteSpace(title) ? "Article sans titre" : title;
    }
}
