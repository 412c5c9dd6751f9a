using NorraRia.Datas.Common;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Common.Services.Implementations;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Scheduling;
using NorraRia.Datas.Common.Services.Scheduling.Tasks;
using NorraRia.Datas.Common.Services.Solum;
using NorraRia.Datas.Databases.Booking.Implementations;
using NorraRia.Datas.Databases.Booking.Interfaces;
using NorraRia.Datas.DatabasesDevices.Implementations;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Datas.Databases.Medias.Implementations;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Implementations;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Datas.Databases.Solum.Implementations;
using NorraRia.Datas.Databases.Solum.Interfaces;
using NorraRia.Models.Solum;

namespace NorraRia
{
    /// <summary>
    /// The media library, schedules, the ESL cloud's labels and the task scheduler: their repositories
    /// and services.
    /// </summary>
    public static class MediaServices
    {
        public static IServiceCollection AddMediaServices(this IServiceCollection services, IConfiguration configuration)
        {
            // the application's folders and URLs as the code reads them (AppConfig.Configuration)
            AppConfig.Configuration = new QuaviZo.sources.configuration
            {
                mediasDir = FullPath(configuration["BraraLin:MediasDir"]),
                mediasURL = configuration["BraraLin:MediasUrl"] ?? "",
                BraraLinDir = FullPath(configuration["BraraLin:BraraLinDir"]),
                tvslideDir = FullPath(configuration["TVTools:TVTSlidePath"]),
                applicationDir = Directory.GetCurrentDirectory()
            };
            services.AddScoped<ITaskLogService, TaskLogService>();
            services.AddScoped<IMediaItemRepository, MediaItemRepository>();
            services.AddScoped<IScheduleRepository, ScheduleRepository>();
            services.AddScoped<IScheduleElementRepository, ScheduleElementRepository>();
            services.AddScoped<IScheduleLevelRepository, ScheduleLevelRepository>();
            services.AddScoped<IScheduleLevelsService, ScheduleLevelsService>();
            services.AddScoped<IArchivedFilesService, ArchivedFilesService>();
            services.AddScoped<ICacheMonitoringService, CacheMonitoringService>();
            services.AddScoped<IMapBoxRepository, MapBoxRepository>();
            services.AddScoped<IMapBoxService, MapBoxService>();
            services.AddScoped<ITVTBookingEltRepository, TVTBookingEltRepository>();

            // ESL cloud (section "Solum": BaseUrl, AccessToken, ModelResolutions). SolumManagementTask is
            // not registered: the cloud's token/image service (ISolumEslService) and its metrics are not
            // in the repository.
            services.Configure<SolumConfiguration>(configuration.GetSection("Solum"));
            services.AddScoped<ISolumCompanyRepository, SolumCompanyRepository>();
            services.AddScoped<ISolumGatewayRepository, SolumGatewayRepository>();
            services.AddScoped<ISolumLabelRepository, SolumLabelRepository>();
            services.AddScoped<ISolumLabelHistoryRepository, SolumLabelHistoryRepository>();
            services.AddHttpClient<ISolumSyncService, SolumSyncService>();

            // task scheduler: one instance per process, its due tasks checked every Scheduler:CheckIntervalSeconds
            // by the hosted service; the tasks it runs are resolved by their class (transient). DeviceEnrichment,
            // DeviceInfoUpdate and SolumManagement have no registered job: their runs are recorded as failed.
            services.AddSingleton<IScheduledTaskRepository, ScheduledTaskRepository>();
            services.AddSingleton<IDistributedTaskLock, DistributedTaskLock>();
            services.AddSingleton<ITaskHeartbeatFactory, TaskHeartbeatFactory>();
            services.AddSingleton<IBackgroundTaskQueue, BackgroundTaskQueue>();
            // the scheduler (a singleton) resolves its tasks from the provider it is given; a scope of its own
            // lives as long as it, so the tasks' scoped services (repositories, RSS services) can be had there
            services.AddSingleton<ITaskSchedulerService>(sp => ActivatorUtilities.CreateInstance<TaskSchedulerService>(sp.CreateScope().ServiceProvider));
            services.AddLocalization(); // RecordSetUpdateTask's IStringLocalizer (keys answered as written without resources)
            services.AddTransient<RecordSetUpdateTask>();
            services.AddHostedService<TaskSchedulerHostedService>();

            return services;
        }

        private static string FullPath(string path)
        {
            return string.IsNullOrEmpty(path) ? "" : Path.GetFullPath(path);
        }
    }
}
