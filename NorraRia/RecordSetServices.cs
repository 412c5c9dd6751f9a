using NorraRia.Datas.Common.Services;
using NorraRia.Datas.Common.Services.Implementations;
using NorraRia.Datas.Common.Services.Implementations.RSS;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins;
using NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using NorraRia.Datas.Common.Services.Implementations.RSS.Plugins;
using NorraRia.Datas.Common.Services.Implementations.RSS.Plugins.Transforms;
using NorraRia.Datas.Common.Services.Shared;
using NorraRia.Datas.Configuration;

namespace NorraRia
{
    /// <summary>
    /// RecordSets' and containers' services and the RSS checks, as ServiceCollectionExtensions
    /// lists them (AddRssSecurityServices, AddRssSimpleServices, AddCommonServices), and the transform
    /// plug-ins with their step.
    /// </summary>
    public static class RecordSetServices
    {
        public static IServiceCollection AddRecordSetServices(this IServiceCollection services, IConfiguration configuration)
        {
            // Bound through IOptions<SecurityConfiguration>. A missing Security section leaves the
            // default values.
            services.Configure<SecurityConfiguration>(configuration.GetSection("Security"));
            services.AddScoped<ISecurityValidator, SecurityValidator>();

            services.AddScoped<IRssValidationService, RssValidationService>();
            services.AddScoped<IRssMediaMappingService, RssMediaMappingService>();
            services.AddScoped<IRssFieldDetectionService, RssFieldDetectionService>();
            services.AddScoped<IRssImageExtractor, RssImageExtractor>();

            // transform plug-ins of the parsed source feed, run by PluginApplicationStep before the transformation
            services.AddSingleton<IRssTransformPlugin, MalformedRssFixerPlugin>();
            // Both plug-ins share one interface. IEnumerable<IRssTransformPlugin> yields
            // MalformedRssFixerPlugin then ITunesRssPlugin, while a single IRssTransformPlugin
            // resolves the last one registered.
            services.AddSingleton<IRssTransformPlugin, ITunesRssPlugin>();
            // A singleton that lives for the whole application and is shared by all requests.
            services.AddSingleton<IRssPluginManager, RssPluginManager>();
            services.AddScoped<PluginApplicationStep>();

            services.AddScoped<IContainerConfigSharedService, ContainerConfigSharedService>();
            services.AddScoped<IRecordSetPathService, RecordSetPathService>();
            services.AddScoped<IRecordSetLifecycleService, RecordSetLifecycleService>();
            services.AddScoped<IRecordSetMetadataService, RecordSetMetadataService>();
            services.AddScoped<IXmlDataService, XmlDataService>();

            // forced RecordSet updates (RSS pipeline into the RecordSet's cache)
            services.AddScoped<IRecordSetAdministrationService, RecordSetAdministrationService>();
            // Returned for chaining in AddNorraRiaServices.
            return services;
        }
    }
}
