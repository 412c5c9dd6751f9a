/*
 * Checks raw RSS, Atom or RDF XML, the transformed TVToolsDatas XML, feed URLs, content size and
 * declared encodings, and returns an RssValidationResult holding error and warning codes, an
 * IsValid flag and a Details dictionary. ValidateFeedAsync parses the source, picks a feed type
 * with DetectFeedType, hands the root to one type-specific validator, then records Dublin Core and
 * MediaRSS presence. Each public method builds its own result, so no state is shared between
 * calls. Errors clear IsValid explicitly, while warnings leave it true.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
  /// <summary>
  /// Service de validation des flux RSS
  /// </summary>
  public class RssValidationService : IRssValidationService
  {
    private readonly ILogger<RssValidationService> _logger;
    /// <summary>
    /// These namespace fields are compared against element namespaces and declarations, so matching
    /// is by exact namespace URI, not by prefix.
    /// </summary>
    private static readonly XNamespace DublinCore = "http://purl.org/dc/elements/1.1/";
    private static readonly XNamespace MediaRss = "http://search.yahoo.com/mrss/";
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

    public RssValidationService(ILogger<RssValidationService> logger)
    {
      _logger = logger;
    }

    /// <summary>
    /// Valide la structure d'un flux RSS source
    /// </summary>
    public async Task<RssValidationResult> ValidateFeedAsync(string sourceXml)
    {
      // The synchronous parse and checks run on the thread pool through Task.Run, so the caller's
      // thread is not held during parsing.
      return await Task.Run(() =>
      {
        // The result starts valid, and each error path below sets IsValid to false itself.
        var result = new RssValidationResult { IsValid = true };

        try
        {
          // Vérification de base
          if (string.IsNullOrWhiteSpace(sourceXml))
          {
            result.AddError("EMPTY_FEED", "Le flux RSS est vide");
            result.IsValid = false;
            return result;
          }

          // Parse XML
          var xmlDoc = XDocument.Parse(sourceXml);
          var root = xmlDoc.Root;

          if (root == null)
          {
            result.AddError("NO_ROOT", "Pas d'élément racine trouvé");
            result.IsValid = false;
            return result;
          }

          // Détecte le type de flux
          var feedType = DetectFeedType(root);
          // The detected type is stored before the type-specific validation runs, so it is
          // reported even when that validation adds errors.
          result.Details["FeedType"] = feedType;

          // Validations spécifiques par type
          switch (feedType)
          {
            case "atom":
              ValidateAtomFeed(root, result);
              break;
            case "rdf":
              ValidateRdfFeed(root, result);
              break;
            // Any root that is not Atom or RDF goes to the RSS 2.0 checks, which report NO_CHANNEL
            // when the root has no unnamespaced channel child.
            default:
              ValidateRssFeed(root, result);
              break;
          }

          // Vérifie présence Dublin Core
          var hasDublinCore = HasDublinCore(root);
          result.Details["HasDublinCore"] = hasDublinCore;

          // Vérifie présence MediaRSS
          var hasMediaRss = HasMediaContent(root);
          result.Details["HasMediaContent"] = hasMediaRss;

          _logger.LogDebug($"[RSS_VALIDATION] Flux validé - Type: {feedType}, Dublin Core: {hasDublinCore}");
        }
        catch (XmlException ex)
        {
          // Malformed XML from XDocument.Parse ends here with INVALID_XML. Any other exception is
          // turned into VALIDATION_ERROR, so this method returns a result instead of throwing.
          result.AddError("INVALID_XML", $"XML invalide: {ex.Message}");
          result.IsValid = false;
        }
        catch (Exception ex)
        {
          result.AddError("VALIDATION_ERROR", $"Erreur validation: {ex.Message}");
          result.IsValid = false;
        }

        return result;
      });
    }

    /// <summary>
    /// Valide un mapping RSS
    /// </summary>
    public async Task<RssValidationResult> ValidateMappingAsync(RssMappingModel mapping, string sourceXml)
    {
      return await Task.Run(() =>
      {
        var result = new RssValidationResult { IsValid = true };

        if (mapping == null)
        {
          result.AddError("NULL_MAPPING", "Mapping null");
          result.IsValid = false;
          return result;
        }

        // Only the null check and the model's own IsValid flag decide the outcome here.
        if (!mapping.IsValid)
        {
          result.AddError("INVALID_MAPPING", "Mapping invalide");
          result.IsValid = false;
          return result;
        }

        return result;
      });
    }

    /// <summary>
    /// Valide la transformation effectuée
    /// </summary>
    public async Task<RssValidationResult> ValidateTransformationAsync(string transformedXml)
    {
      return await Task.Run(() =>
      {
        var result = new RssValidationResult { IsValid = true };

        if (string.IsNullOrWhiteSpace(transformedXml))
        {
          result.AddError("EMPTY_TRANSFORMED", "XML transformé vide");
          result.IsValid = false;
          return result;
        }

        try
        {
          var xmlDoc = XDocument.Parse(transformedXml);
          var root = xmlDoc.Root;

          // Vérifie que la racine est bien TVToolsDatas
          if (root?.Name.LocalName != "TVToolsDatas")
          {
            result.AddError("INVALID_ROOT", "Racine doit être TVToolsDatas");
            result.IsValid = false;
            return result;
          }

          // Vérifie présence des TVToolsData
          var items = root.Descendants("TVToolsData").ToList();
          if (!items.Any())
          {
            result.AddWarning("NO_ITEMS", "Aucun item TVToolsData trouvé");
          }

          result.Details["ItemCount"] = items.Count;
        }
        catch (XmlException ex)
        {
          result.AddError("INVALID_TRANSFORMED_XML", $"XML transformé invalide: {ex.Message}");
          result.IsValid = false;
        }

        return result;
      });
    }

    /// <summary>
    /// Valide une URL de flux RSS
    /// </summary>
    public async Task<RssValidationResult> ValidateUrlAsync(string url)
    {
      return await Task.Run(() =>
      {
        var result = new RssValidationResult { IsValid = true };

        if (string.IsNullOrWhiteSpace(url))
        {
          result.AddError("EMPTY_URL", "URL vide");
          result.IsValid = false;
          return result;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
          result.AddError("INVALID_URL", "URL invalide");
          result.IsValid = false;
          return result;
        }

        if (uri.Scheme != "http" && uri.Scheme != "https")
        {
          result.AddError("INVALID_SCHEME", "Seuls HTTP et HTTPS sont supportés");
          result.IsValid = false;
          return result;
        }

        return result;
      });
    }

    /// <summary>
    /// Valide la taille d'un contenu RSS
    /// </summary>
    public RssValidationResult ValidateSize(string content, int maxSizeKb = 5000)
    {
      var result = new RssValidationResult { IsValid = true };

      if (string.IsNullOrEmpty(content))
      {
        result.AddError("EMPTY_CONTENT", "Contenu vide");
        result.IsValid = false;
        return result;
      }

      // The size is the UTF-8 byte count divided by 1024 with integer division. For example, 1500
      // bytes gives 1 KB and 1023 bytes gives 0.
      var sizeKb = System.Text.Encoding.UTF8.GetByteCount(content) / 1024;

      // Because the value is floored, 5000 × 1024 + 1023 bytes still gives 5000 and triggers no
      // warning at the default limit. Exceeding the limit only adds a warning and never clears
      // IsValid.
      if (sizeKb > maxSizeKb)
      {
        result.AddWarning("LARGE_CONTENT", $"Contenu volumineux: {sizeKb}KB > {maxSizeKb}KB");
      }

      result.Details["SizeKb"] = sizeKb;
      return result;
    }

    /// <summary>
    /// Valide l'encodage d'un contenu
    /// </summary>
    public RssValidationResult ValidateEncoding(string content, string declaredEncoding)
    {
      var result = new RssValidationResult { IsValid = true };

      // Vérifie encodage déclaré
      if (!string.IsNullOrWhiteSpace(declaredEncoding))
      {
        try
        {
          // GetEncoding throws for names the runtime does not recognise. Any such exception
          // becomes a warning rather than an error.
          System.Text.Encoding.GetEncoding(declaredEncoding);
          result.Details["EncodingValid"] = true;
        }
        catch
        {
          result.AddWarning("INVALID_ENCODING", $"Encodage déclaré invalide: {declaredEncoding}");
          result.Details["EncodingValid"] = false;
        }
      }

      return result;
    }

    #region Private validation methods

    /// <summary>
    /// Checks run in a fixed order. A "feed" root is Atom only in the Atom namespace. Any root
    /// whose lowercased local name is "rdf", or whose namespace URI contains "rdf", is RDF. An
    /// "rss" root with version="1.0" is also treated as RDF. Everything else falls back to "rss".
    /// </summary>
    private string DetectFeedType(XElement root)
    {
      var rootName = root.Name.LocalName.ToLower();

      if (rootName == "feed" && root.Name.Namespace == Atom)
      {
        return "atom";
      }
      else if (rootName == "rdf" || root.Name.NamespaceName.Contains("rdf"))
      {
        return "rdf";
      }
      else if (rootName == "rss")
      {
        var version = root.Attribute("version")?.Value;
        return version == "1.0" ? "rdf" : "rss";
      }

      return "rss"; // Par défaut
    }

    private void ValidateRssFeed(XElement root, RssValidationResult result)
    {
      // Element with a plain name finds only the direct, unnamespaced channel child of the root.
      var channel = root.Element("channel");

      if (channel == null)
      {
        result.AddError("NO_CHANNEL", "Élément channel manquant");
        result.IsValid = false;
        return;
      }

      // Validation du channel
      var title = channel.Element("title")?.Value;
      // A missing or blank title is an error, whereas a missing description is only a warning.
      if (string.IsNullOrWhiteSpace(title))
      {
        result.AddError("NO_TITLE", "Titre du channel manquant");
        result.IsValid = false;
      }

      var description = channel.Element("description");
      if (description == null)
      {
        result.AddWarning("NO_DESCRIPTION", "Élément description du channel manquant");
      }

      // Validation des items
      var items = channel.Elements("item").ToList();
      result.Details["ItemCount"] = items.Count;

      if (!items.Any())
      {
        result.AddWarning("NO_ITEMS", "Aucun item trouvé");
      }
    }

    private void ValidateAtomFeed(XElement root, RssValidationResult result)
    {
      // Validation Atom
      var entries = root.Elements(Atom + "entry").ToList();
      result.Details["ItemCount"] = entries.Count;

      if (!entries.Any())
      {
        result.AddWarning("NO_ENTRIES", "Aucun entry trouvé");
      }
    }

    private void ValidateRdfFeed(XElement root, RssValidationResult result)
    {
      // Validation RDF
      var items = root.Descendants().Where(e => e.Name.LocalName.ToLower() == "item").ToList();
      result.Details["ItemCount"] = items.Count;

      if (!items.Any())
      {
        result.AddWarning("NO_ITEMS", "Aucun item trouvé");
      }
    }

    private bool HasDublinCore(XElement root)
    {
      // The declaration is looked for only on the root element. If it is absent, any descendant
      // element in the Dublin Core namespace also counts, but attributes in that namespace do not.
      var hasDcNamespace = root.Attributes()
          .Any(a => a.IsNamespaceDeclaration &&
                    a.Value == DublinCore.NamespaceName);

      if (hasDcNamespace)
        return true;

      // Vérifie si des éléments dc: existent
      return root.Descendants()
          .Any(e => e.Name.Namespace == DublinCore);
    }

    private bool HasMediaContent(XElement root)
    {
      // Any descendant element in the MediaRSS namespace counts, and so does an element named
      // "enclosure" in any namespace.
      return root.Descendants()
          .Any(e => e.Name.Namespace == MediaRss ||
                    e.Name.LocalName == "enclosure");
    }

    #endregion
  }
}
