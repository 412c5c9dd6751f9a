using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations.RSS;

/// <summary>
/// Implémentation du service de configuration RSS
/// Centralise l'accès à la configuration RSS avec validation et fallback
/// </summary>
public class RssConfigurationService : IRssConfigurationService
{
    private readonly ILogger<RssConfigurationService> _logger;
    private readonly IConfiguration _configuration;
    private readonly ITVToolsConfiguration _tvToolsConfig;

    /// <summary>
    /// Initialise une nouvelle instance de RssConfigurationService
    /// </summary>
    /// <param name="logger">Logger pour l'enregistrement des opérations</param>
    /// <param name="configuration">Configuration IConfiguration</param>
    /// <param name="tvToolsConfig">Configuration TVTools (MediasDir, etc.)</param>
    public RssConfigurationService(
        ILogger<RssConfigurationService> logger,
        IConfiguration configuration,
        ITVToolsConfiguration tvToolsConfig)
    {
        _logger = logger;
        _configuration = configuration;
        _tvToolsConfig = tvToolsConfig;
    }

    /// <inheritdoc/>
    public int DefaultMaxItems => _configuration.GetValue<int>("RSS:DefaultMaxItems", 10);

    /// <inheritdoc/>
    public int PreviewMaxItems => _configuration.GetValue<int>("RSS:PreviewMaxItems", 3);

    /// <inheritdoc/>
    public bool PreserveRecentFiles => _configuration.GetValue<bool>("RSS:PreserveRecentFiles", true);

    /// <inheritdoc/>
    public int CacheExpirationMinutes => _configuration.GetValue<int>("RSS:CacheExpirationMinutes", 60);

    /// <inheritdoc/>
    public int FileAgeThresholdHours => _configuration.GetValue<int>("RSS:FileAgeThresholdHours", 24);

    /// <inheritdoc/>
    public int MaxMediaFileSizeMB => _configuration.GetValue<int>("RSS:MaxMediaFileSizeMB", 50);

    /// <inheritdoc/>
    public int RssDownloadTimeoutSeconds => _configuration.GetValue<int>("RSS:RssDownloadTimeoutSeconds", 30);

    /// <inheritdoc/>
    public int MediaDownloadTimeoutSeconds => _configuration.GetValue<int>("RSS:MediaDownloadTimeoutSeconds", 30);

    /// <inheritdoc/>
    public RssSecuritySettings SecuritySettings
    {
        get
        {
            // Lire les propriétés via la section RSS:Security
            // Les valeurs en appsettings.json réécrasent automatiquement les défauts C#
            var settings = new RssSecuritySettings();
            // Bind leaves properties absent from the section at the values set by
            // RssSecuritySettings' own initializers.
            _configuration.GetSection("RSS:Security").Bind(settings);

            // Validation des plages pour les propriétés numériques
            if (settings.MaxRssSizeMB <= 0) settings.MaxRssSizeMB = 10;
            // Zero or negative values, which Bind accepts, are replaced with 10, 5 and 60 rather
            // than rejected.
            if (settings.MaxRedirects <= 0) settings.MaxRedirects = 5;
            if (settings.RequestsPerMinute <= 0) settings.RequestsPerMinute = 60;

            // A new instance is built and bound on every read, so configuration changes are picked
            // up but callers should cache the result if they read it often.
            return settings;
        }
    }

    /// <inheritdoc/>
    /// <summary>
    /// Génère les options de traitement des médias à partir de la configuration
    /// </summary>
    /// <param name="overrideMaxItems">Override optionnel pour le nombre d'items</param>
    /// <returns>Options configurées pour le traitement des médias</returns>
    public RssMediaProcessingOptions GetMediaProcessingOptions(int? overrideMaxItems = null)
    {
        // Valider que MediasDir est configuré
        if (string.IsNullOrEmpty(_tvToolsConfig?.MediasDir))
        {
            // Checked first so no options object is ever returned with an empty MediasDir.
            _logger.LogError("MediasDir non configuré dans ITVToolsConfiguration");
            throw new InvalidOperationException("Configuration.MediasDir est requis mais non défini");
        }

        return new RssMediaProcessingOptions
        {
            MaxItems = overrideMaxItems ?? DefaultMaxItems,
            PreserveRecentFiles = PreserveRecentFiles,
            MediasDir = _tvToolsConfig.MediasDir,
            FileAgeThresholdHours = FileAgeThresholdHours,
            MaxFileSizeMB = MaxMediaFileSizeMB,
            DownloadTimeoutSeconds = MediaDownloadTimeoutSeconds
        };
    }
}
