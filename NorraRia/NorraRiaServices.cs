using Microsoft.AspNetCore.Authentication.JwtBearer;
using NorraRia.Datas.Common.Middleware.Authentication;
using Microsoft.IdentityModel.Tokens;
using NorraRia.Datas.Common.Services.Implementations;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Implementations;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Authentication.Implementations;
using NorraRia.Datas.Databases.Authentication.Interfaces;
using NorraRia.Datas.Common.Security;
using NorraRia.Datas.Common.Services.AI;
using NorraRia.Datas.Databases.Buildings.Implementations;
using NorraRia.Datas.Databases.Buildings.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Implementations;
using NorraRia.Datas.Databases.Recordset.Implementations;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Datas.Databases.Resources.Implementations;
using NorraRia.Datas.Databases.Resources.Interfaces;
using NorraRia.Datas.Databases.Sensors.Implementations;
using NorraRia.Datas.Databases.Sensors.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Interfaces;
using NorraRia.Datas.Databases.Users.Implementations;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Datas.DatabasesDevices.Implementations;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using TVTAppAPIServices;

namespace NorraRia
{
    /// <summary>
    /// NorraRia's services, registered the same way by NorraRia's Program and by the Blazor admin.
    /// </summary>
    public static class NorraRiaServices
    {
        public static IServiceCollection AddNorraRiaServices(this IServiceCollection services, IConfiguration configuration)
        {
            // configuration (appsettings.json)
            TVToolsConfiguration tvTools = configuration.GetSection("TVTools").Get<TVToolsConfiguration>() ?? new TVToolsConfiguration();
            // A missing section yields a default object rather than null. FullPath and the
            // singleton registrations below therefore never receive null.
            BraraLinConfiguration braraLin = configuration.GetSection("BraraLin").Get<BraraLinConfiguration>() ?? new BraraLinConfiguration();
            JwtSettings jwt = configuration.GetSection("Jwt").Get<JwtSettings>() ?? new JwtSettings();
            // folders of appsettings.json may be relative to the working folder
            tvTools.TVToolsDir = FullPath(tvTools.TVToolsDir);
            tvTools.MediasDir = FullPath(tvTools.MediasDir);
            tvTools.UploadPath = FullPath(tvTools.UploadPath);
            tvTools.EhpadPath = FullPath(tvTools.EhpadPath);
            tvTools.TVTSlidePath = FullPath(tvTools.TVTSlidePath);
            braraLin.BraraLinDir = FullPath(braraLin.BraraLinDir);
            braraLin.MediasDir = FullPath(braraLin.MediasDir);
            // Folders are resolved before registration. Every consumer of these singletons gets
            // the same absolute paths, even if the working folder changes later. For example,
            // "medias" under working folder /app becomes /app/medias.
            services.AddSingleton<ITVToolsConfiguration>(tvTools);
            services.AddSingleton<IBraraLinConfiguration>(braraLin);
            services.AddSingleton(jwt);
            // Bound through IOptions, so values are read from the section when the options are
            // first requested, not here.
            services.Configure<DeviceCryptographicOptions>(configuration.GetSection("DeviceCryptographic"));

            // state kept between requests, services and repositories
            services.AddSingleton<ITVTStateManager, TVTStateManager>();
            services.AddScoped<ISessionService, SessionService>();
            services.AddScoped<ISynchronizationService, SynchronizationService>();
            // Fully qualified because TVTAppAPIServices also has a NotificationService, registered
            // below for TelsaRa.INotificationService. The two interfaces resolve to different
            // classes.
            services.AddScoped<INotificationService, NorraRia.Datas.Common.Services.Implementations.NotificationService>();
            services.AddScoped<IStatisticsService, StatisticsService>();
            services.AddScoped<IFileService, FileService>();
            services.AddScoped<ILicenseService, LicenseService>();
            services.AddScoped<IPPCCommandService, PPCCommandService>();
            services.AddScoped<IDeviceRegistrationCodeService, DeviceRegistrationCodeService>();
            services.AddScoped<IDeviceAuthenticationService, DeviceAuthenticationService>();
            services.AddScoped<ICryptoService, CryptoService>();
            services.AddSingleton<NorraRia.Datas.Common.Middleware.Caching.ICacheService, NorraRia.Datas.Common.Middleware.Caching.CacheService>();
            services.AddScoped<IUpdateDatabaseStructure, UpdateDatabaseStructure>();
            services.AddSingleton<IDeviceCryptographicService, DeviceCryptographicService>();
            services.AddScoped<IDeviceRepository, DeviceRepository>();
            // The concrete repository is registered once, and both interfaces resolve it from the
            // container. One request thus shares a single StatisticsRepository for both
            // interfaces, instead of getting two separate instances.
            services.AddScoped<StatisticsRepository>();
            services.AddScoped<IStatisticsRepository>(sp => sp.GetRequiredService<StatisticsRepository>());
            services.AddScoped<IStatsMdbRepository>(sp => sp.GetRequiredService<StatisticsRepository>());
            services.AddScoped<IUserRefreshTokenRepository, UserRefreshTokenRepository>();
            services.AddScoped<ITVTUserRepository, TVTUserRepository>();
            services.AddScoped<ILogsRepository, LogsRepository>();
            services.AddScoped<IJournalModifRepository, JournalModifRepository>();
            services.AddScoped<IUserSessionCacheRepository, UserSessionCacheRepository>();
            services.AddScoped<ITVTUserProfilePersonaliseRepository, TVTUserProfilePersonaliseRepository>();
            services.AddScoped<IUpdateDatabaseDevicesStructure, UpdateDatabaseDevicesStructure>();
            services.AddScoped<IRecordsetCacheRepository, RecordsetCacheRepository>();
            services.AddScoped<IRecordSetCacheService, RecordSetCacheService>();
            services.AddScoped<IBatimentRepository, BatimentRepository>();
            services.AddScoped<IFloorRepository, FloorRepository>();
            services.AddScoped<IRoomRepository, RoomRepository>();
            services.AddScoped<IRessourceRepository, RessourceRepository>();
            services.AddScoped<IIPX800Repository, IPX800Repository>();
            services.AddScoped<ICapteurRepository, CapteurRepository>();

            // hosted services: temporary RecordSets cleanup, AI keys of appsettings.json encrypted at start
            services.AddSingleton<ApiKeyDecryptionService>();
            services.AddSingleton<AIConfigurationEncryptionService>();
            // Hosted services start in registration order, so the encryption hosted service starts
            // before the RecordSet cleanup.
            services.AddHostedService<AIConfigurationEncryptionHostedService>();
            services.AddHostedService<RecordSetCleanupService>();
            services.AddRssPipeline(); // RSS pipeline and plug-ins (RssPipelineServices.cs)
            services.AddRecordSetServices(configuration); // RecordSets, containers, RSS checks (RecordSetServices.cs)
            services.AddScoped<NorraRia.Datas.Common.Services.Interfaces.Deployments.IDeploymentRingService, NorraRia.Datas.Common.Services.Implementations.Deployments.DeploymentRingService>();
            services.AddScoped<IEncodingAwareDownloadService, EncodingAwareDownloadService>();
            services.AddMediaServices(configuration); // media library, schedules, task scheduler (MediaServices.cs)

            // TelsaRa (api/v1)
            services.AddScoped<IAuthenticationService, AuthenticationService>();
            services.AddScoped<TelsaRa.ISettingsGlobalService, SettingsGlobalService>();
            services.AddScoped<TelsaRa.IBuildingService, BuildingService>();
            services.AddScoped<TelsaRa.IResourceService, ResourceService>();
            services.AddScoped<TelsaRa.INotificationService, TVTAppAPIServices.NotificationService>();

            // JWT bearer for TelsaRa
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
                .AddJwtBearer(options =>
                {
                    // Keeps claim types as they appear in the token, such as "sub". Without this
                    // they would be renamed to the long mapped claim URIs.
                    options.MapInboundClaims = false;
                    // Only issuer, audience and signing key are set here. Every other check, such
                    // as token lifetime, keeps the library defaults.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidIssuer = jwt.Issuer,
                        ValidAudience = jwt.Audience,
                        IssuerSigningKey = AuthenticationService.GetSigningKey(jwt)
                    };
                })
                // X-API-Key header: a user's AI API key
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>("ApiKey", null);
            // BlazorOnly: a signed-in user of the admin pages, not an API key (AIAccess) caller
            services.AddAuthorization(options => options.AddPolicy("BlazorOnly", policy => policy
                .RequireAuthenticatedUser()
                .RequireAssertion(context => !context.User.HasClaim(c => c.Type == "AIAccess"))));

            // Json.NET as the code's own serializer: member names as written (the schedule's items
            // have both "next" and "Next"), names of requests matched whatever their case
            services.AddControllers().AddApplicationPart(typeof(NorraRiaServices).Assembly)
                .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver());
            // Returning the collection lets calls be chained.
            return services;
        }

        /// <summary>
        /// Null and empty paths are returned unchanged. Path.GetFullPath would throw on them, and
        /// unset folders stay unset instead of becoming the working folder.
        /// </summary>
        private static string FullPath(string path)
        {
            return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path);
        }
    }
}
