using SybeVik.Services;

namespace SybeVik
{
    /// <summary>
    /// The admin's own services, beside NorraRia's (AddNorraRiaServices).
    /// </summary>
    public static class SybeVikServices
    {
        public static IServiceCollection AddSybeVikServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<AdminSecurityService>();
            services.AddSingleton<AdminConfigStore>();
            services.AddScoped<IContainerConfigService, ContainerConfigService>();
            services.AddScoped<SybeVik.ViewModels.ContainerConfigViewModel>();
            services.AddHttpContextAccessor(); // LocalizationService's language from the address or cookie
            return services;
        }
    }
}
