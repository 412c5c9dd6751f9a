using NorraRia.Datas.Common.Services.Implementations;
using NorraRia.Datas.Common.Services.Implementations.RSS;
using NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Common.Services.Plugins;

namespace NorraRia
{
    /// <summary>
    /// The RSS pipeline (SecureRssOrchestratorV2, its steps and services) and the plug-in
    /// manager, as ServiceCollectionExtensions lists them.
    /// </summary>
    public static class RssPipelineServices
    {
        public static IServiceCollection AddRssPipeline(this IServiceCollection services)
        {
            services.AddScoped<ILocalizationService, LocalizationService>();
            // One plug-in manager for the whole application, shared across requests.
            services.AddSingleton<IUnifiedPluginManager, UnifiedPluginManager>();

            services.AddScoped<IRssMappingService, RssMappingService>();
            services.AddScoped<IRssTransformService, RssTransformService>();
            services.AddScoped<IRssPersistenceService, RssPersistenceService>();
            services.AddScoped<IRssConfigurationService, RssConfigurationService>();
            services.AddScoped<IRssMediaProcessor, RssMediaProcessor>();

            // The steps are registered by concrete type and can only be resolved as those types.
            services.AddScoped<SecurityValidationStepV2>();
            services.AddScoped<MappingDetectionStep>();
            services.AddScoped<TransformationStep>();
            services.AddScoped<PluginExecutionStep>();
            services.AddScoped<HtmlSanitizationStep>();
            services.AddScoped<TranslationStep>();
            services.AddScoped<MediaProcessingStep>();
            services.AddScoped<PersistenceStep>();

            // The concrete type and the interface are separate registrations. Within one scope,
            // resolving both gives two different orchestrator instances.
            services.AddScoped<SecureRssOrchestratorV2>();
            services.AddScoped<IRssOrchestrator, SecureRssOrchestratorV2>();
            return services;
        }
    }
}
