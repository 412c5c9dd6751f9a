using Microsoft.AspNetCore.Authentication.Cookies;
using NorraRia;
using SybeVik.Host;

namespace SybeVik
{
    /// <summary>
    /// SybeVik's start: NorraRia's services (shared registration), the admin's own services, the
    /// sign-in cookie of the admin pages, then the Blazor server components.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // the framework's scripts (blazor.web.js) from the build's static web assets, in any environment
            builder.WebHost.UseStaticWebAssets();
            builder.Services.AddNorraRiaServices(builder.Configuration);
            builder.Services.AddSybeVikServices(builder.Configuration);

            // the admin pages: signed in by cookie (NorraRia's users), BlazorOnly policy of NorraRia
            builder.Services.AddAuthentication(options =>
            {
                options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                options.DefaultChallengeScheme = CookieAuthenticationDefaults.AuthenticationScheme;
            }).AddCookie(options =>
            {
                options.LoginPath = "/account/login";
                options.AccessDeniedPath = "/account/login";
            });
            builder.Services.AddCascadingAuthenticationState();
            builder.Services.AddRazorComponents().AddInteractiveServerComponents();

            var app = builder.Build();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseAntiforgery();
            app.MapStaticAssets();
            app.MapAccountEndpoints();
            app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
            app.Run();
        }
    }
}
