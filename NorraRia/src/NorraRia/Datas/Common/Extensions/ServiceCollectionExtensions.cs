using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Security.Http;
using NorraRia.Datas.Common.Security.Pipeline;
using NorraRia.Datas.Common.Security.Validation;
using NorraRia.Datas.Common.Security.Xml;
using NorraRia.Datas.Common.Services;
using NorraRia.Datas.Common.Services.DataHub.Implementations;
using NorraRia.Datas.Common.Services.DataHub.Interfaces;
using NorraRia.Datas.Common.Services.Implementations.RSS;
using NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Common.Services.Plugins;
using NorraRia.Datas.Common.Services.Shared;
using NorraRia.Datas.Common.Services.Shared.RecordSet;
using NorraRia.Datas.Common.Services.Shared.RecordSet.Implementations;

namespace NorraRia.Datas.Common.Extensions
{
    /// <summary>
    /// Extensions pour l'injection de dépendances.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Ajoute le pipeline RSS V2 et toutes ses dépendances.
        /// </summary>
        public static IServiceCollection AddRssPipelineV2Core(this IServiceCollection services)
        {
            // 1. Services de sécurité
            services.AddRssSecurityServices();

            // 2. Services RSS standards
            services.AddRssSimpleServices();

            // 3. Étapes du pipeline
            services.AddRssPipelineSteps();

            // 4. Orchestrateur principal
            services.AddScoped<SecureRssOrchestratorV2>();
            // SecureRssOrchestratorV2 is registered twice, once as itself and once behind
            // IRssOrchestrator. Because these are two separate scoped registrations, a scope that
            // resolves both gets two different instances, not one shared one.
            services.AddScoped<IRssOrchestrator, SecureRssOrchestratorV2>();

            return services;
        }

        /// <summary>
        /// Ajoute les services de sécurité.
        /// </summary>
        public static IServiceCollection AddRssSecurityServices(this IServiceCollection services)
        {
            // Services de sécurité
            services.AddSingleton<ISecureXmlParser, SecureXmlParser>();
            // The singletons here are created once per container and outlive every request. Any
            // scoped service they take through their constructors would be captured for the whole
            // application lifetime.
            services.AddSingleton<IUrlValidator, UrlValidator>();
            services.AddSingleton<ISecureHttpClient, SecureHttpClient>();
            services.AddSingleton<ISecureDataPipelineService, SecureDataPipelineService>();
            // This is the only scoped service in this group, so a singleton registered above must
            // not take it as a dependency.
            services.AddScoped<ISecurityValidator, SecurityValidator>();

            return services;
        }

        /// <summary>
        /// Ajoute les services RSS standards.
        /// </summary>
        public static IServiceCollection AddRssSimpleServices(this IServiceCollection services)
        {
            // Services RSS
            services.AddScoped<IRssValidationService, RssValidationService>();
            services.AddScoped<IRssMappingService, RssMappingService>();
            services.AddScoped<IRssTransformService, RssTransformService>();
            services.AddScoped<IRssPersistenceService, RssPersistenceService>();
            services.AddScoped<IRssMediaMappingService, RssMediaMappingService>();
            services.AddScoped<IRssFieldDetectionService, RssFieldDetectionService>();
            services.AddScoped<IRssConfigurationService, RssConfigurationService>();
            services.AddScoped<IRssMediaProcessor, RssMediaProcessor>();

            return services;
        }

        /// <summary>
        /// Ajoute les étapes du pipeline.
        /// </summary>
        public static IServiceCollection AddRssPipelineSteps(this IServiceCollection services)
        {
            // Étapes du pipeline
            services.AddScoped<SecurityValidationStepV2>();
            // These steps are registered as concrete types with no shared interface. Whatever runs
            // them must resolve each one by its class, and the registration order here does not
            // set the order they run in.
            services.AddScoped<MappingDetectionStep>();
            services.AddScoped<TransformationStep>();
            services.AddScoped<PluginExecutionStep>();
            services.AddScoped<HtmlSanitizationStep>();
            services.AddScoped<MediaProcessingStep>();
            services.AddScoped<PersistenceStep>();

            return services;
        }


        /// <summary>
        /// Ajoute les services du plugin system.
        /// </summary>
        private static IServiceCollection AddPluginSystem(this IServiceCollection services)
        {
            // Gestionnaire de plugins unifié (singleton)
            services.AddSingleton<IUnifiedPluginManager, UnifiedPluginManager>();

            // This method is private, so it can only be called from inside this class.
            // IUnifiedPluginManager becomes available only where that happens.
            return services;
        }

        /// <summary>
        /// Ajoute les services communs (MediaPath et DataParserService).
        /// </summary>
        public static IServiceCollection AddCommonServices(this IServiceCollection services)
        {
            // Services de base pour la gestion des médias
            services.AddSingleton<IMediaConfiguration, MediaConfiguration>();
            // MediaConfiguration is a singleton while MediaPathService is scoped. The scoped
            // service may depend on the configuration, but the configuration must not depend on
            // the scoped service.
            services.AddScoped<IMediaPathService, MediaPathService>();

            // Services de parsing des données
            services.AddScoped<IDataParserService, DataParserService>();

            // Services de rendu d'aperçu
            services.AddScoped<IPreviewRenderService, PreviewRenderService>();

            // Services de configuration des conteneurs
            services.AddScoped<IContainerConfigSharedService, ContainerConfigSharedService>();

            // Services partagés RecordSet
            services.AddScoped<IRecordSetPreviewService, RecordSetPreviewService>();

            return services;
        }

        /// <summary>
        /// Ajoute les services de synchronisation DataHub.
        /// </summary>
        public static IServiceCollection AddDataHubServices(this IServiceCollection services)
        {
            // Service proxy DataHub (gère les requêtes DataHub ↔ TVTools)
            services.AddScoped<IDataHubProxyService, DataHubProxyService>();

            // Service de synchronisation DataHub
            services.AddScoped<IDataHubSyncService, DataHubSyncService>();

            // Service de fond pour synchronisation périodique
            services.AddHostedService<DataHubSyncHostedService>();

            // The hosted service is started by the host and runs outside any request scope. It has
            // to create its own scope before it can use the scoped sync and proxy services
            // registered just above.
            return services;
        }

        /// <summary>
        /// Configure les options RSS.
        /// </summary>
        public static IServiceCollection ConfigureRssOptions(
            this IServiceCollection services,
            Action<RssOptions> configure)
        {
            // Each call adds another configure action. When RssOptions is built, the actions run
            // in the order they were registered, so a later call overrides values set by an
            // earlier one.
            services.Configure(configure);
            return services;
        }
    }

    /// <summary>
    /// Options pour la configuration RSS.
    /// </summary>
    public class RssOptions
    {
        /// <summary>
        /// These defaults apply whenever no configure action sets the property, for example 10
        /// items and a 30-second download timeout.
        /// </summary>
        public bool EnablePlugins { get; set; } = true;
        public int DefaultMaxItems { get; set; } = 10;
        public int DownloadTimeoutSeconds { get; set; } = 30;
        public string MediaCacheDirectory { get; set; } = "misc/cache/rss";
        public bool PreserveRecentFiles { get; set; } = true;
    }
}
