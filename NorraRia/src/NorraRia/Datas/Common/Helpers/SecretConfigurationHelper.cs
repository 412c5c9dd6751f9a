using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using static NorraRia.Datas.Common.AppConfig;

namespace NorraRia.Datas.Common.Helpers;

/// <summary>
/// Helper to get secret configuration with fallback support for unified config.xml and temporary configSecret.xml
/// Priority: IConfiguration (secure) → configSecret.xml (temporary) → config.xml (legacy/warning)
/// </summary>
public static class SecretConfigurationHelper
{
    /// <summary>
    /// The result of the first load, including null, is kept for the process lifetime; a file added
    /// or removed later is not seen until restart.
    /// </summary>
    private static configurationSecret _cachedConfigSecret;
    private static bool _configSecretChecked = false;

    /// <summary>
    /// Loads configSecret.xml once and caches the result
    /// </summary>
    private static configurationSecret GetConfigSecret()
    {
        // The flag and the field are set without locking, so two first callers may both load the
        // file; the last one to finish sets the cached value.
        if (!_configSecretChecked)
        {
            _cachedConfigSecret = configurationSecret.TryLoadFromAppDirectory();
            _configSecretChecked = true;
        }
        return _cachedConfigSecret;
    }

    /// <summary>
    /// Generic method to get configSecret with fallback chain
    /// </summary>
    /// <param name="configuration">IConfiguration instance with Secrets: prefix for secure config</param>
    /// <param name="iConfigKey">Key to look for in IConfiguration (e.g., "Secrets:YouTubeApiKey")</param>
    /// <param name="configSecretSelector">Function to get value from configurationSecret</param>
    /// <param name="configSelector">Function to get value from configuration</param>
    /// <returns>The secret value or null if not found</returns>
    private static string GetSecretWithFallback(
        IConfiguration configuration,
        string iConfigKey,
        Func<configurationSecret, string> configSecretSelector,
        Func<configuration, string> configSelector)
    {
        string value;

        // Priority 1: Check IConfiguration (secure, from IIS Environment Variables)
        value = configuration?[iConfigKey];
        if (!string.IsNullOrWhiteSpace(value))
            return value;

        // Priority 2: Check configSecret.xml (temporary, self-deleting after migration)
        var secret = GetConfigSecret();
        if (secret != null)
        {
            // Reached only when the secrets file loaded; a blank field in it still falls through
            // to config.xml.
            value = configSecretSelector(secret);
            if (!string.IsNullOrWhiteSpace(value))
                return value;
        }

        // Priority 3: Check config.xml (fallback, but not secure)
        if (AppConfig.Configuration != null)
        {
            value = configSelector(AppConfig.Configuration);
            if (!string.IsNullOrWhiteSpace(value))
                return value;
        }

        // Null means no source had a usable value; callers must handle it.
        return null;
    }

    /// <summary>
    /// Get JWT Secret Key with fallback
    /// </summary>
    public static string GetJwtSecretKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:JwtSecretKey",
            cs => cs.secretKey,
            c => c.secretKey);
    }

    /// <summary>
    /// Get YouTube API Key with fallback
    /// </summary>
    public static string GetYouTubeApiKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:YouTubeApiKey",
            cs => cs.youtubeApiKey,
            c => c.youtubeApiKey);
    }

    /// <summary>
    /// Get Google API Key with fallback
    /// </summary>
    public static string GetGoogleApiKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:GoogleApiKey",
            cs => cs.googleApiKey,
            c => c.googleApiKey);
    }

    /// <summary>
    /// Get Google Secret ID with fallback
    /// </summary>
    public static string GetGoogleSecretId(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:GoogleSecretId",
            cs => cs.googleSecreteId,
            c => c.googleSecreteId);
    }

    /// <summary>
    /// Get Facebook App Secret Key with fallback
    /// </summary>
    public static string GetFacebookAppSecretKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:FacebookAppSecretKey",
            cs => cs.facebookAppSecretKey,
            c => c.facebookAppSecretKey);
    }

    /// <summary>
    /// Get Yammer Client ID with fallback
    /// </summary>
    public static string GetYammerClientId(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:YammerClientId",
            cs => cs.yammerClientId,
            c => c.yammerClientId);
    }

    /// <summary>
    /// Get Instagram Client ID with fallback
    /// </summary>
    public static string GetInstagramClientId(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:InstagramClientId",
            cs => cs.instagramClientID,
            c => c.instagramClientID);
    }

    /// <summary>
    /// Get Instagram Client Secret with fallback
    /// </summary>
    public static string GetInstagramClientSecret(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:InstagramClientSecret",
            cs => cs.instagramClientSecret,
            c => c.instagramClientSecret);
    }

    /// <summary>
    /// Get Office365 Client ID with fallback
    /// </summary>
    public static string GetOffice365ClientId(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:Office365ClientId",
            cs => cs.office365ClientId,
            c => c.office365ClientId);
    }

    /// <summary>
    /// Get Office365 Tenant with fallback
    /// </summary>
    public static string GetOffice365Tenant(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:Office365Tenant",
            cs => cs.office365Tenant,
            c => c.office365Tenant);
    }

    /// <summary>
    /// Get DataHub API Key with fallback
    /// </summary>
    public static string GetDataHubApiKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:DataHubApiKey",
            cs => cs.dataHubApiKey,
            c => default); // configuration (config.xml) doesn't have dataHubApiKey
    }

    /// <summary>
    /// Get RSS.app API Key with fallback
    /// </summary>
    public static string GetRssAppApiKey(IConfiguration configuration)
    {
        return GetSecretWithFallback(configuration, "Secrets:RssAppApiKey",
            cs => cs.rssAppApiKey,
            c => default); // configuration (config.xml) doesn't have rssAppApiKey
    }

    /// <summary>
    /// Diagnostic method to check which configuration source is being used for a secret
    /// </summary>
    public static string GetSecretSource(IConfiguration configuration, string secretName)
    {
        string value;
        var iConfigKey = $"Secrets:{secretName}";

        value = configuration?[iConfigKey];
        if (!string.IsNullOrWhiteSpace(value))
            return "IIS Environment Variables (🔒 SECURE)";

        // Unlike GetSecretWithFallback, this reports the secrets file as the source whenever the
        // file loaded, even if the named field in it is blank.
        var secret = GetConfigSecret();
        if (secret != null)
        {
            return "configSecret.xml (⚠️ TEMPORARY - run Deploy-TVTools-Secrets.ps1)";
        }

        // Likewise reports config.xml whenever it is loaded, without checking that it holds this
        // secret, so the label can be shown for secrets such as DataHubApiKey that config.xml
        // never supplies.
        if (AppConfig.Configuration != null)
        {
            return "config.xml (⚠️ LEGACY - not secure)";
        }

        return "NOT FOUND";
    }

    /// <summary>
    /// Log diagnostic info about secret sources
    /// </summary>
    public static void LogSecretsSourceDiagnostic(IConfiguration configuration, ILogger logger)
    {
        // Logs only source labels, never the secret values themselves.
        logger.LogInformation("=== Secrets Configuration Diagnostic ===");
        logger.LogInformation("JWT Secret Key: " + GetSecretSource(configuration, "JwtSecretKey"));
        logger.LogInformation("YouTube API Key: " + GetSecretSource(configuration, "YouTubeApiKey"));
        logger.LogInformation("Google API Key: " + GetSecretSource(configuration, "GoogleApiKey"));
        logger.LogInformation("DataHub API Key: " + GetSecretSource(configuration, "DataHubApiKey"));
        logger.LogInformation("RSS.app API Key: " + GetSecretSource(configuration, "RssAppApiKey"));

        var configSecret = GetConfigSecret();
        if (configSecret != null)
        {
            logger.LogWarning("⚠️ configSecret.xml FOUND - Run Deploy-TVTools-Secrets.ps1 to secure secrets in IIS");
        }

        logger.LogInformation("========================================");
    }
}
