using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace SybeVik
{
    /// <summary>
    /// Sign-in of the admin pages: NorraRia's users and passwords (IAuthenticationService), the signed-in
    /// user's e-mail and id (those of his token) kept in a cookie.
    /// </summary>
    public static class AccountEndpoints
    {
        public static void MapAccountEndpoints(this WebApplication app)
        {
            app.MapGet("/account/login", (HttpContext context, IAntiforgery antiforgery, string error) =>
            {
                var tokens = antiforgery.GetAndStoreTokens(context);
                var message = string.IsNullOrEmpty(error) ? "" : "<p style=\"color:red\">Identifiant ou mot de passe incorrect</p>";
                return Results.Content($@"<!DOCTYPE html><html><head><meta charset=""utf-8""><title>SybeVik</title></head><body>
<h3>Connexion</h3>{message}
<form method=""post"" action=""/account/login"">
<input type=""hidden"" name=""{tokens.FormFieldName}"" value=""{WebUtility.HtmlEncode(tokens.RequestToken)}"" />
<p><input name=""email"" placeholder=""e-mail"" /></p><p><input name=""password"" type=""password"" placeholder=""mot de passe"" /></p>
<p><button type=""submit"">Se connecter</button></p></form></body></html>", "text/html");
            });

            app.MapPost("/account/login", async (HttpContext context, TVTAppAPIServices.IAuthenticationService authentication) =>
            {
                var form = await context.Request.ReadFormAsync();
                string email = form["email"];
                var user = await authentication.AuthenticateAsync(email, form["password"]);
                if (user == null)
                {
                    return Results.Redirect("/account/login?error=1");
                }
                var token = new Microsoft.IdentityModel.JsonWebTokens.JsonWebToken(user.AccessToken);
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, token.GetClaim("nameid").Value), new Claim(ClaimTypes.NameIdentifier, token.GetClaim("userId").Value) }, CookieAuthenticationDefaults.AuthenticationScheme);
                await context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
                return Results.Redirect("/admin/advanced-config");
            });
        }
    }
}
