/*
 * Downloads files that Yammer attachments keep in SharePoint. ExtractSharePointUrl and
 * DetermineStrategy read the attachment JSON's sharepoint and download_url entries.
 * DownloadFromSharePointAsync first tries a plain download through ISecureDownloadService. When
 * that fails and a token is supplied, it falls back to the Microsoft Graph shares endpoint with a
 * bearer token. Failures come back as DownloadResult failures rather than exceptions: Graph
 * failures carry the HTTP status code, and exceptions carry 0.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service pour gérer les images SharePoint dans Yammer
    /// </summary>
    public class YammerSharePointService
    {
        private readonly HttpClient _httpClient;
        private readonly ILogger<YammerSharePointService> _logger;
        private readonly ISecureDownloadService _downloadService;

        public YammerSharePointService(
            HttpClient httpClient,
            ILogger<YammerSharePointService> logger,
            ISecureDownloadService downloadService)
        {
            _httpClient = httpClient;
            _logger = logger;
            _downloadService = downloadService;
        }

        /// <summary>
        /// Extraire l'URL SharePoint depuis l'attachment JSON
        /// </summary>
        public string ExtractSharePointUrl(JObject attachment)
        {
            // Vérifier si c'est un fichier SharePoint
            var sharepointUrl = attachment["sharepoint_web_url"]?.ToString();
            // A missing key or null token gives null through ?. and falls through to the id check.
            if (!string.IsNullOrEmpty(sharepointUrl))
            {
                _logger.LogInformation($"URL SharePoint trouvée: {sharepointUrl}");
                return sharepointUrl;
            }

            // Alternative: construire depuis les IDs
            var sharepointId = attachment["sharepoint_id"]?.ToString();
            // An id alone is only logged; without a site address no URL is built, so the method
            // returns null.
            if (!string.IsNullOrEmpty(sharepointId))
            {
                _logger.LogInformation($"SharePoint ID trouvé: {sharepointId}");
                // Nécessite les infos du site SharePoint pour construire l'URL complète
            }

            return null;
        }

        /// <summary>
        /// Télécharger depuis SharePoint avec authentification
        /// </summary>
        public async Task<DownloadResult> DownloadFromSharePointAsync(
            string sharePointUrl,
            string localPath,
            string graphAccessToken)
        {
            try
            {
                _logger.LogInformation($"Téléchargement depuis SharePoint: {sharePointUrl}");

                // Option 1: Essayer le téléchargement direct
                var directResult = await _downloadService.DownloadMediaAsync(
                    sharePointUrl,
                    localPath,
                    CancellationToken.None);

                // A successful direct download returns at once, and the token is never used in
                // that case.
                if (directResult.Success)
                {
                    _logger.LogInformation("Téléchargement direct depuis SharePoint réussi");
                    return directResult;
                }

                // Option 2: Utiliser Graph API si on a un token
                if (!string.IsNullOrEmpty(graphAccessToken))
                {
                    // The Graph result replaces the direct one, so when both fail the caller sees
                    // the Graph error, not the first.
                    return await DownloadViaGraphAsync(sharePointUrl, localPath, graphAccessToken);
                }

                _logger.LogWarning("Impossible de télécharger depuis SharePoint, utilisation de l'URL Yammer");
                
                return directResult; // Retourner l'erreur initiale
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Erreur lors du téléchargement SharePoint: {sharePointUrl}");
                // Only exceptions from the direct attempt reach here, since DownloadViaGraphAsync
                // catches its own; 0 fills the status slot because no HTTP response exists.
                return DownloadResult.CreateFailure(ex.Message, sharePointUrl, 0);
            }
        }

        /// <summary>
        /// Télécharger via Microsoft Graph API
        /// </summary>
        private async Task<DownloadResult> DownloadViaGraphAsync(
            string sharePointUrl,
            string localPath,
            string accessToken)
        {
            try
            {
                // Convertir l'URL SharePoint en format Graph API
                // Format: https://graph.microsoft.com/v1.0/shares/{encoded_url}/driveItem/content
                var encodedUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(sharePointUrl))
                    .TrimEnd('=')
                    .Replace('+', '-')
                    .Replace('/', '_');

                // The share id is the URL's UTF-8 bytes in base64url form without padding,
                // prefixed with "u!": "ab" encodes to "YWI=" and becomes "YWI", while "a>?" gives
                // "YT4/" and becomes "YT4_".
                var graphUrl = $"https://graph.microsoft.com/v1.0/shares/u!{encodedUrl}/driveItem/content";

                _logger.LogInformation($"Téléchargement via Graph API: {graphUrl}");

                var request = new HttpRequestMessage(HttpMethod.Get, graphUrl);
                // The token is sent only in this header; the logged Graph URL holds the encoded
                // share URL but not the token.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    // FileMode.Create overwrites any existing file at localPath; the stream is
                    // closed before FileInfo reads the length, so the size covers every copied
                    // byte.
                    using (var fileStream = new FileStream(localPath, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }

                    var fileInfo = new FileInfo(localPath);
                    _logger.LogInformation($"Fichier téléchargé via Graph: {fileInfo.Length} bytes");

                    // The duration is TimeSpan.Zero because no timing is taken; the content type
                    // is null when the response carries none.
                    return DownloadResult.CreateSuccess(
                        localPath,
                        response.Content.Headers.ContentType?.ToString(),
                        fileInfo.Length,
                        TimeSpan.Zero,
                        sharePointUrl);
                }
                else
                {
                    // The body is read only for the log; the returned failure keeps the status
                    // name and its numeric code, for example 404 for NotFound.
                    var error = await response.Content.ReadAsStringAsync();
                    _logger.LogError($"Erreur Graph API: {response.StatusCode} - {error}");
                    return DownloadResult.CreateFailure($"Graph API error: {response.StatusCode}", sharePointUrl, (int)response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du téléchargement via Graph");
                return DownloadResult.CreateFailure(ex.Message, sharePointUrl, 0);
            }
        }

        /// <summary>
        /// Déterminer la méthode de téléchargement optimale
        /// </summary>
        public YammerDownloadStrategy DetermineStrategy(JObject attachment)
        {
            // The SharePoint route needs both storage_type exactly "SHAREPOINT" (case-sensitive)
            // and a non-empty sharepoint_web_url; otherwise the direct strategy is chosen, even
            // for SharePoint storage.
            var storageType = attachment["storage_type"]?.ToString();
            var sharepointUrl = attachment["sharepoint_web_url"]?.ToString();

            // Si SharePoint, utiliser Graph API de préférence
            if (storageType == "SHAREPOINT" && !string.IsNullOrEmpty(sharepointUrl))
            {
                // YammerUrl comes from download_url in both branches and may be null;
                // SharePointUrl is set only here.
                return new YammerDownloadStrategy
                {
                    Type = YammerDownloadType.SharePoint,
                    SharePointUrl = sharepointUrl,
                    YammerUrl = attachment["download_url"]?.ToString(),
                    RequiresGraphToken = true,
                    Message = "Fichier stocké dans SharePoint. Token Graph API recommandé."
                };
            }

            // Sinon, téléchargement direct Yammer
            return new YammerDownloadStrategy
            {
                Type = YammerDownloadType.Direct,
                YammerUrl = attachment["download_url"]?.ToString(),
                RequiresGraphToken = false,
                Message = "Téléchargement direct depuis Yammer"
            };
        }
    }

    /// <summary>
    /// Result of DetermineStrategy; SharePointUrl stays null for the Direct type.
    /// </summary>
    public class YammerDownloadStrategy
    {
        public YammerDownloadType Type { get; set; }
        public string SharePointUrl { get; set; }
        public string YammerUrl { get; set; }
        public bool RequiresGraphToken { get; set; }
        public string Message { get; set; }
    }
}
