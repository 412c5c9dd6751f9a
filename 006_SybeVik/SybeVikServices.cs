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
            return services;
        }
    }
}
