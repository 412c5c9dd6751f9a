using System;
using System.Collections.Generic;
using System.Linq;

namespace NorraRia.Datas.Common.Services.Utilities
{
    /// <summary>
    /// Détecteur de réseaux sociaux pour déterminer si une URL nécessite Rss.app
    /// 
    /// Cette classe statique identifie les URLs appartenant aux plateformes sociales
    /// qui nécessitent une extraction via les services Rss.app plutôt que l'extraction directe.
    /// </summary>
    public static class SocialMediaDetector
    {
        /// <summary>
        /// Hosts des réseaux sociaux supportés par Rss.app
        /// </summary>
        private static readonly HashSet<string> SocialMediaHosts = new(StringComparer.OrdinalIgnoreCase)
        {
            "instagram.com",
            "linkedin.com", 
            "facebook.com",
            "twitter.com",
            "x.com",
            "tiktok.com"
        };

        /// <summary>
        /// Détermine si une URL nécessite Rss.app pour l'extraction
        /// </summary>
        /// <param name="url">URL à tester</param>
        /// <returns>True si l'URL appartient à un réseau social supporté par Rss.app</returns>
        public static bool RequiresRssApp(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            try
            {
                // Lowercasing first lets the plain == and EndsWith below match without a
                // case-insensitive comparison.
                var uri = new Uri(url.ToLower());
                return SocialMediaHosts.Any(host => uri.Host == host || uri.Host.EndsWith("." + host));
            }
            catch
            {
                // Unparseable or relative URLs are treated as not social rather than raising.
                return false;
            }
        }

        /// <summary>
        /// Vérifie si un host appartient à un réseau social supporté
        /// </summary>
        /// <param name="host">Host à tester (ex: "instagram.com")</param>
        /// <returns>True si le host est un réseau social</returns>
        public static bool IsSocialMediaHost(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
                return false;

            return SocialMediaHosts.Any(socialHost => 
                host.Equals(socialHost, StringComparison.OrdinalIgnoreCase) ||
                host.EndsWith("." + socialHost, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Retourne la liste des hosts supportés pour debug/info
        /// </summary>
        /// <returns>Collection des hosts supportés</returns>
        public static IReadOnlySet<string> GetSupportedHosts()
        {
            // Returns the live set itself; callers see it through the read-only interface only.
            return SocialMediaHosts;
        }
    }
}
