/*
 * Hooks into Google OAuth2 sign-in. It sends the browser to the redirect URI the middleware
 * prepared, and after sign-in it stores Google's access token in the identity as an
 * ExternalAccessToken claim.
 */
using System;
using System.Security.Claims;
using System.Security.Policy;
using Microsoft.Owin.Security.Google;
using System.Threading.Tasks;
using System.Web;
using DorvoMex.Models;

namespace DorvoMex.Providers
{
    public class GoogleAuthProvider : IGoogleOAuth2AuthenticationProvider
    {

        public void ApplyRedirect(GoogleOAuth2ApplyRedirectContext context)
        {
            context.Response.Redirect(context.RedirectUri);
        }

        public Task Authenticated(GoogleOAuth2AuthenticatedContext context)
        {
            context.Identity.AddClaim(new Claim("ExternalAccessToken", context.AccessToken));
            // No asynchronous work is done, so an already completed task is returned.
            return Task.FromResult<Object>(null);
        }

        /// <summary>
        /// Leaves the return endpoint context unchanged.
        /// </summary>
        public Task ReturnEndpoint(GoogleOAuth2ReturnEndpointContext context)
        {
            return Task.FromResult<Object>(null);
        }
    }
}
