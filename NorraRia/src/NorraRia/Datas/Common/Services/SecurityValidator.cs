using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NorraRia.Datas.Configuration;

namespace NorraRia.Datas.Common.Services
{
    /// <summary>
    /// Implémentation du validateur de sécurité
    /// </summary>
    public class SecurityValidator : ISecurityValidator
    {
        private readonly SecurityConfiguration _securityConfig;
        private readonly ILogger<SecurityValidator> _logger;
        /// <summary>
        /// The pattern only requires a dotted host after http(s)://; anything after the host is
        /// accepted as is, so paths and queries are not checked here.
        /// </summary>
        private readonly Regex _urlRegex = new(@"^https?://[\w\-]+(\.[\w\-]+)+[/#?]?.*$", 
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches every character that is not a word character, hyphen, dot or space, so each one
        /// is swapped for an underscore.
        /// </summary>
        private readonly Regex _safeFileNameRegex = new(@"[^\w\-. ]", RegexOptions.Compiled);

        public SecurityValidator(IOptions<SecurityConfiguration> securityConfig, ILogger<SecurityValidator> logger)
        {
            // Resolving Value once here fixes the settings for the lifetime of this instance;
            // later configuration reloads are not seen.
            _securityConfig = securityConfig?.Value ?? throw new ArgumentNullException(nameof(securityConfig));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Vérifie si une URL est sécurisée et autorisée
        /// </summary>
        /// <param name="url">URL à valider</param>
        /// <returns>True si l'URL est sécurisée</returns>
        public bool IsUrlSafe(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    _logger.LogWarning("URL vide ou null rejetée");
                    return false;
                }

                // Vérification du format URL
                if (!_urlRegex.IsMatch(url))
                {
                    _logger.LogWarning("Format d'URL invalide : {Url}", url);
                    return false;
                }

                // Vérification du protocole HTTP ou HTTPS
                var uri = new Uri(url);
                // The regex already limits the scheme to http or https, so this check only
                // restates that rule on the parsed Uri.
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    _logger.LogWarning("Protocole non autorisé : {Scheme} pour l'URL {Url}", uri.Scheme, url);
                    return false;
                }

                // Vérification des domaines autorisés (si configuré)
                if (_securityConfig.AllowedDomains?.Any() == true)
                {
                    // A domain matches itself and any subdomain: "example.com" allows
                    // "a.example.com" but not "badexample.com", because of the leading dot.
                    var isAllowed = _securityConfig.AllowedDomains.Any(domain => 
                        uri.Host.Equals(domain, StringComparison.OrdinalIgnoreCase) ||
                        uri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));

                    if (!isAllowed)
                    {
                        _logger.LogWarning("Domaine non autorisé : {Host}", uri.Host);
                        return false;
                    }
                }

                _logger.LogDebug("URL validée avec succès : {Url}", url);
                return true;
            }
            catch (Exception ex)
            {
                // Any parse failure, for example new Uri on a string the regex let through, ends
                // up here as a plain rejection rather than an exception.
                _logger.LogError(ex, "Erreur lors de la validation de l'URL : {Url}", url);
                return false;
            }
        }

        /// <summary>
        /// Vérifie si un type de média est autorisé
        /// </summary>
        /// <param name="contentType">Type MIME à vérifier</param>
        /// <returns>True si le type est autorisé</returns>
        public bool IsMediaTypeSafe(string contentType)
        {
            if (string.IsNullOrWhiteSpace(contentType))
            {
                _logger.LogWarning("Content-Type vide ou null");
                return false;
            }

            // Extraire le type MIME principal (avant le point-virgule pour les paramètres)
            string mimeType = contentType.Split(';')[0].Trim().ToLowerInvariant();

            var isAllowed = _securityConfig.AllowedMediaTypes.Any(allowed => 
                allowed.Equals(mimeType, StringComparison.OrdinalIgnoreCase));

            if (!isAllowed)
            {
                _logger.LogWarning("Type de média non autorisé : {ContentType}", mimeType);
            }

            return isAllowed;
        }

        /// <summary>
        /// Vérifie si la taille d'un fichier est acceptable
        /// </summary>
        /// <param name="size">Taille en octets</param>
        /// <returns>True si la taille est acceptable</returns>
        public bool IsFileSizeSafe(long size)
        {
            // Zero and negative sizes are rejected as well as oversized ones; a size exactly equal
            // to the maximum passes.
            var isSafe = size > 0 && size <= _securityConfig.MaxMediaSizeBytes;

            if (!isSafe)
            {
                _logger.LogWarning("Taille de fichier non autorisée : {Size} octets (max: {MaxSize})", 
                    size, _securityConfig.MaxMediaSizeBytes);
            }

            return isSafe;
        }

        /// <summary>
        /// Nettoie un nom de fichier pour éviter les caractères dangereux
        /// </summary>
        /// <param name="fileName">Nom de fichier à nettoyer</param>
        /// <returns>Nom de fichier sécurisé</returns>
        public string SanitizeFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return "unnamed";

            // Récupérer juste le nom du fichier (sans le chemin)
            fileName = Path.GetFileName(fileName);

            // Remplacer les caractères dangereux
            fileName = _safeFileNameRegex.Replace(fileName, "_");

            // Réduire les points consécutifs
            fileName = Regex.Replace(fileName, @"\.{2,}", ".");

            // Éviter les noms de fichiers trop longs
            if (fileName.Length > 255)
            {
                var extension = Path.GetExtension(fileName);
                var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                // Keeps the extension and trims the stem so the total is exactly 255: a 300-char
                // name with ".mp4" keeps 251 stem characters.
                fileName = nameWithoutExt.Substring(0, 255 - extension.Length) + extension;
            }

            // Éviter les noms vides
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = "unnamed";

            _logger.LogDebug("Nom de fichier sanitisé : {FileName}", fileName);
            return fileName;
        }

        /// <summary>
        /// Valide une URL RSS spécifiquement
        /// </summary>
        /// <param name="url">URL du flux RSS</param>
        /// <returns>Résultat de la validation</returns>
        public ValidationResult ValidateRssUrl(string url)
        {
            try
            {
                var details = new Dictionary<string, object>();

                if (string.IsNullOrWhiteSpace(url))
                {
                    return ValidationResultExtensions.Failure("L'URL RSS ne peut pas être vide", details);
                }

                // The URL is added to details only after the empty check, so an empty-URL failure
                // carries an empty dictionary.
                details["url"] = url;

                // Vérification du format URL
                if (!_urlRegex.IsMatch(url))
                {
                    details["regex_match"] = false;
                    return ValidationResultExtensions.Failure("Format d'URL invalide", details);
                }

                var uri = new Uri(url);
                details["scheme"] = uri.Scheme;
                details["host"] = uri.Host;

                // Validation de sécurité de base
                if (!IsUrlSafe(url))
                {
                    return ValidationResultExtensions.Failure("URL non sécurisée ou domaine non autorisé", details);
                }

                _logger.LogInformation("URL RSS validée avec succès : {Url}", url);
                return ValidationResultExtensions.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la validation de l'URL RSS : {Url}", url);
                // Details gathered before the exception are dropped; the failure carries only the
                // message.
                return ValidationResultExtensions.Failure($"Erreur de validation : {ex.Message}", null);
            }
        }

        /// <summary>
        /// Valide une URL de média spécifiquement
        /// </summary>
        /// <param name="url">URL du média</param>
        /// <returns>Résultat de la validation</returns>
        public ValidationResult ValidateMediaUrl(string url)
        {
            try
            {
                var details = new Dictionary<string, object>();

                if (string.IsNullOrWhiteSpace(url))
                {
                    return ValidationResultExtensions.Failure("L'URL du média ne peut pas être vide", details);
                }

                details["url"] = url;

                // Validation de sécurité de base
                if (!IsUrlSafe(url))
                {
                    return ValidationResultExtensions.Failure("URL non sécurisée ou domaine non autorisé", details);
                }

                // Extraire le nom de fichier de l'URL pour validation d'extension
                var uri = new Uri(url);
                // AbsolutePath excludes the query, so an extension given only in the query string
                // is not examined.
                var path = uri.AbsolutePath;
                if (!string.IsNullOrEmpty(path))
                {
                    var fileName = Path.GetFileName(path);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // Vérifier les extensions bloquées
                        if (IsExtensionBlocked(fileName))
                        {
                            details["blocked_extension"] = Path.GetExtension(fileName);
                            return ValidationResultExtensions.Failure("Extension de fichier bloquée", details);
                        }
                    }
                }

                _logger.LogInformation("URL média validée avec succès : {Url}", url);
                return ValidationResultExtensions.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la validation de l'URL média : {Url}", url);
                return ValidationResultExtensions.Failure($"Erreur de validation : {ex.Message}", null);
            }
        }

        /// <summary>
        /// Vérifie si une extension de fichier est bloquée
        /// </summary>
        /// <param name="fileName">Nom de fichier à vérifier</param>
        /// <returns>True si l'extension est bloquée</returns>
        public bool IsExtensionBlocked(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // Path.GetExtension returns the dot, e.g. ".exe", so configured blocked extensions
            // must include the leading dot to match.
            var extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
                return false;

            var isBlocked = _securityConfig.BlockedExtensions.Any(blocked =>
                blocked.Equals(extension, StringComparison.OrdinalIgnoreCase));

            if (isBlocked)
            {
                _logger.LogWarning("Extension bloquée détectée : {Extension} dans {FileName}", extension, fileName);
            }

            return isBlocked;
        }
    }
}
