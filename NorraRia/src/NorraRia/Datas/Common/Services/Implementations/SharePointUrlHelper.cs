using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Utilitaire pour corriger les URLs SharePoint avec des encodages malformés
    /// </summary>
    public static class SharePointUrlHelper
    {
        /// <summary>
        /// Corrige une URL SharePoint avec des caractères malformés
        /// </summary>
        public static string FixSharePointUrl(string url, ILogger logger = null)
        {
            // Null and empty input come back unchanged, so callers always get back the value they
            // passed in.
            if (string.IsNullOrEmpty(url))
                return url;

            try
            {
                // Pattern pour détecter les caractères malformés
                if (url.Contains("%EF%BF%BD") || url.Contains("�"))
                {
                    logger?.LogWarning("URL SharePoint avec caractères malformés détectée: {Url}", url);

                    // The Uri constructor throws on a relative or malformed address. That
                    // exception is caught below and the original URL is returned.
                    var uri = new Uri(url);
                    var fileName = Path.GetFileName(uri.LocalPath);

                    // Décoder le nom de fichier
                    var cleanFileName = HttpUtility.UrlDecode(fileName);
                    logger?.LogInformation("Nom de fichier décodé: {FileName}", cleanFileName);

                    // A replacement character that is still there after decoding means the bytes
                    // were already lost upstream. The URL is returned as is in that case too.
                    if (cleanFileName.Contains("�"))
                    {
                        logger?.LogWarning("Impossible de corriger automatiquement l'URL");
                        return url;
                    }
                }

                // Every path through this method returns the input unchanged. Only the log output
                // differs.
                return url;
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Erreur lors de la correction de l'URL: {Url}", url);
                return url;
            }
        }

        /// <summary>
        /// Génère plusieurs variantes d'URL pour essayer de télécharger
        /// </summary>
        public static string[] GenerateUrlVariants(string originalUrl, ILogger logger = null)
        {
            // The original URL always comes first, so callers trying the variants in order attempt
            // it before any guessed form.
            var variants = new List<string> { originalUrl };

            try
            {
                // Variante 1: URL corrigée manuellement
                if (originalUrl.Contains("%EF%BF%BD"))
                {
                    // Essayer avec différents caractères
                    var possibleChars = new[] { "%C3%A9", "%C3%A8", "%C3%AA", "%C3%A0", "%C3%A7", "%C3%B4", "%C3%AE" };
                    foreach (var chr in possibleChars)
                    {
                        // Replace substitutes every occurrence, so a URL with two bad sequences
                        // gets the same candidate character in both places.
                        var variant = originalUrl.Replace("%EF%BF%BD", chr);
                        if (!variants.Contains(variant))
                        {
                            variants.Add(variant);
                            logger?.LogInformation("Variante générée: {Variant}", variant);
                        }
                    }

                    // Variante 3: URL sans le caractère problématique
                    var pattern = @"(.+?)%EF%BF%BD(.+)";
                    // The lazy first group stops at the first bad sequence. For "a%EF%BF%BD.pdf"
                    // this gives "a" and ".pdf", and the variant becomes "a.pdf".
                    var match = Regex.Match(originalUrl, pattern);
                    // The bad sequence is only dropped when it sits right before the extension.
                    // This leaves the file type intact.
                    if (match.Success && match.Groups[2].Value.StartsWith("."))
                    {
                        var variant = match.Groups[1].Value + match.Groups[2].Value;
                        variants.Add(variant);
                        logger?.LogInformation("Variante simplifiée: {Variant}", variant);
                    }
                }

                // Variante 2: URL avec paramètre de téléchargement
                if (!originalUrl.EndsWith("/download"))
                {
                    // This appends a query even if the URL already has one, which produces a
                    // second "?".
                    variants.Add(originalUrl + "?download=1");
                }
            }
            catch (Exception ex)
            {
                // On failure, whatever variants were already collected are still returned.
                logger?.LogError(ex, "Erreur lors de la génération des variantes d'URL");
            }

            return variants.ToArray();
        }

        /// <summary>
        /// Vérifie si une URL SharePoint a des problèmes d'encodage
        /// </summary>
        public static bool HasEncodingIssues(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // The three forms cover the percent-encoded UTF-8 bytes, the literal character, and
            // the %u escape style.
            return url.Contains("%EF%BF%BD") ||
                   url.Contains("�") ||
                   url.Contains("%uFFFD");
        }

        /// <summary>
        /// Extrait le nom de fichier sans les caractères problématiques
        /// </summary>
        public static string ExtractCleanFileName(string sharePointUrl)
        {
            try
            {
                // Any exception here, including a null or relative URL, makes the method return
                // null rather than throw.
                var uri = new Uri(sharePointUrl);
                var fileName = Path.GetFileName(uri.LocalPath);

                // Décoder l'URL
                fileName = HttpUtility.UrlDecode(fileName);

                // Remplacer les caractères problématiques
                fileName = fileName.Replace("�", "_");

                return fileName;
            }
            catch
            {
                return null;
            }
        }
    }
}
