/*
 * Classifies Yammer attachment image URLs and derives download hints from the URL text alone, with
 * no network access. ParseSharePointUrl is the shared step: it splits the URL into path and query
 * and takes the numeric file id from the path. It marks the URL as SharePoint-backed only when the
 * storage query value is exactly "SHAREPOINT". GenerateAlternativeUrls and DetermineStrategy both
 * build on that result. SharePointImageInfo and DownloadStrategy carry the results.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Helper pour les images partagées dans SharePoint via Yammer
    /// </summary>
    public static class YammerSharePointHelper
    {
        /// <summary>
        /// Détecter si c'est une image SharePoint
        /// </summary>
        public static bool IsSharePointImage(string url)
        {
            // && binds tighter than ||, so the third test needs both "/uploaded_files/" and
            // "preview"; every test is case-sensitive, and a null url throws.
            return url.Contains("storage=SHAREPOINT") || 
                   url.Contains("api.engage.cloud.microsoft") ||
                   url.Contains("/uploaded_files/") && url.Contains("preview");
        }

        /// <summary>
        /// Extraire les informations d'une URL SharePoint
        /// </summary>
        public static SharePointImageInfo ParseSharePointUrl(string url)
        {
            // Requires an absolute URL, since new Uri throws UriFormatException otherwise; missing
            // query keys come back as null.
            var uri = new Uri(url);
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);

            return new SharePointImageInfo
            {
                FileId = ExtractFileId(uri.AbsolutePath),
                NetworkId = query["network_id"],
                UserId = query["uid"],
                Storage = query["storage"],
                IsSharePoint = query["storage"] == "SHAREPOINT",
                OriginalUrl = url
            };
        }

        /// <summary>
        /// Extraire l'ID du fichier depuis le chemin
        /// </summary>
        private static string ExtractFileId(string path)
        {
            // Takes the first run of digits after "uploaded_files/":
            // ".../uploaded_files/12345/preview" gives "12345", and no match gives an empty
            // string.
            var match = Regex.Match(path, @"uploaded_files/(\d+)");
            return match.Success ? match.Groups[1].Value : "";
        }

        /// <summary>
        /// Générer les URLs alternatives pour tester
        /// </summary>
        public static string[] GenerateAlternativeUrls(string originalUrl)
        {
            var info = ParseSharePointUrl(originalUrl);
            
            // Only the storage query value decides; a URL that IsSharePointImage accepts through
            // its other tests still returns just itself here.
            if (!info.IsSharePoint)
            {
                return new[] { originalUrl };
            }

            // Candidates in trial order. When the URL has no "/preview", entries 3 and 5 equal the
            // original, and an empty FileId makes entry 4 contain "uploaded_files//download".
            return new[]
            {
                // 1. URL originale
                originalUrl,
                
                // 2. Sans les paramètres SharePoint
                originalUrl.Split('?')[0],
                
                // 3. Avec /download au lieu de /preview
                originalUrl.Replace("/preview", "/download"),
                
                // 4. Format API Yammer direct
                $"https://www.yammer.com/api/v1/uploaded_files/{info.FileId}/download",
                
                // 5. Avec /image (si c'est une image)
                originalUrl.Replace("/preview", "/image")
            };
        }

        /// <summary>
        /// Déterminer la stratégie de téléchargement
        /// </summary>
        public static DownloadStrategy DetermineStrategy(string url)
        {
            var info = ParseSharePointUrl(url);

            // RecommendedMethod holds a method name as text for the caller; nothing here invokes
            // it.
            if (info.IsSharePoint)
            {
                return new DownloadStrategy
                {
                    RequiresCookies = true,
                    RequiresBearer = false,
                    Message = "Cette image SharePoint nécessite des cookies de session Yammer",
                    RecommendedMethod = "DownloadYammerMediaWithCookiesAsync",
                    AlternativeMessage = "Alternative : Utiliser Microsoft Graph API avec permissions Files.Read.All"
                };
            }

            return new DownloadStrategy
            {
                RequiresCookies = false,
                RequiresBearer = false,
                Message = "Image publique, téléchargement direct possible",
                RecommendedMethod = "DownloadMediaAsync"
            };
        }
    }

    public class SharePointImageInfo
    {
        public string FileId { get; set; }
        public string NetworkId { get; set; }
        public string UserId { get; set; }
        public string Storage { get; set; }
        public bool IsSharePoint { get; set; }
        public string OriginalUrl { get; set; }
    }

    public class DownloadStrategy
    {
        public bool RequiresCookies { get; set; }
        public bool RequiresBearer { get; set; }
        public string Message { get; set; }
        public string RecommendedMethod { get; set; }
        public string AlternativeMessage { get; set; }
    }
}
