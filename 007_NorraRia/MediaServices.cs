using NorraRia.Datas.Databases.Medias.Implementations;
using NorraRia.Datas.Databases.Medias.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Implementations;
using NorraRia.Datas.Databases.Scheduling.Interfaces;

namespace NorraRia
{
    /// <summary>
    /// The media library, schedules and the task scheduler: their repositories and services.
    /// </summary>
    public static class MediaServices
    {
        public static IServiceCollection AddMediaServices(this IServiceCollection services)
        {
            services.AddScoped<IMediaItemRepository, MediaItemRepository>();
            services.AddScoped<IScheduleRepository, ScheduleRepository>();
            services.AddScoped<IScheduleElementRepository, ScheduleElementRepository>();
            return services;
        }
    }
}
