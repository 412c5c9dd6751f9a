/*
 * Guards Web API requests by reading a bearer token from the Authorization header and validating
 * it as a JWT. It checks the token against an RSA public key taken from a PFX certificate in the
 * application directory, plus the issuer and audience from appSettings. On success the resulting
 * principal is stored on HttpContext.Current.User and the request continues down the pipeline; a
 * missing header also lets the request continue. When validation throws, the handler logs
 * diagnostics to logAuth1.txt and short-circuits with a 401 or 500 response, adding CORS headers
 * for allowed origins. The key, the validation parameters and the log path are static and built on
 * the first request that needs them.
 */
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using QuaviZo.sources;
namespace DorvoMex.Helper
{
    internal class TokenValidationHandler : DelegatingHandler
    {
        private static SymmetricSecurityKey securityKey = null;

        private static TokenValidationParameters validationParameters = null;
        /// <summary>
        /// Cached RSA public key; once set, the certificate is not reloaded for the life of the
        /// process.
        /// </summary>
        private static RsaSecurityKey key = null;
        private static string logfile = "";
        private static bool TryRetrieveToken(HttpRequestMessage request, out string token)
        {
            token = null;
            IEnumerable<string> authzHeaders;
            // More than one Authorization header counts as no token, the same as an absent header.
            if (!request.Headers.TryGetValues("Authorization", out authzHeaders) || authzHeaders.Count() > 1)
            {
                return false;
            }
            var bearerToken = authzHeaders.ElementAt(0);
            // A value lacking the exact Bearer prefix is used as-is, so a raw token also works;
            // e.g. Bearer abc.def.ghi yields abc.def.ghi.
            token = bearerToken.StartsWith("Bearer ") ? bearerToken.Substring(7) : bearerToken;
            return true;
        }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Stays Unauthorized unless a non-validation exception below switches it to
            // InternalServerError; it only affects the short-circuit response at the end.
            var statusCode = HttpStatusCode.Unauthorized;
            string token;
            if (!TryRetrieveToken(request, out token))
            {
                statusCode = HttpStatusCode.Unauthorized;
                AjouteDebug("!!!! no JWT token!");
                // Without a token the request is not rejected here; it proceeds with
                // HttpContext.Current.User left untouched by this handler.
                return base.SendAsync(request, cancellationToken);
            }
            try
            {
                // Runs until a key is cached: loads the PFX with c.secretKey as its password, and
                // an unreadable file or wrong password throws into the general catch, giving a 500
                // and a retry on the next request.
                if (key == null)
                {
                    configuration c = HttpContext.Current.Application["Configuration"] as configuration;
                    string pass = c.secretKey;
                    string name = c.pfxName;
                    string fullName = c.applicationDir + "\\" + name;

                    // Lecture du certificat RSA X.509
                    X509KeyStorageFlags keyStorageFlags = X509KeyStorageFlags.Exportable;
                    var certificate = new X509Certificate2(fullName, pass, keyStorageFlags);
                    if (certificate == null) { AjouteDebug("cert is null"); return base.SendAsync(request, cancellationToken); }
                    // Only the public key is needed to verify signatures; a certificate without an
                    // RSA key leaves key null and the request passes through without validation.
                    RSA r = certificate.GetRSAPublicKey();
                    if (r == null) { AjouteDebug("r=null"); return base.SendAsync(request, cancellationToken); }
                    key = new RsaSecurityKey(r);
                    

                if (key == null) { AjouteDebug("key == null"); return base.SendAsync(request, cancellationToken); }

                validationParameters = new TokenValidationParameters()
                {
                    ValidAudience = System.Configuration.ConfigurationManager.AppSettings["audience"],
                    ValidIssuer = System.Configuration.ConfigurationManager.AppSettings["issuer"],
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    LifetimeValidator = this.LifetimeValidator,
                    IssuerSigningKey = key,
                };
                }

            if (key == null) return base.SendAsync(request, cancellationToken);

            SecurityToken securityToken;
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            {
                // ValidateToken checks signature, issuer, audience and lifetime through the custom
                // validator; any failure throws and skips the pass-through.
                HttpContext.Current.User = tokenHandler.ValidateToken(token, validationParameters, out securityToken);
                return base.SendAsync(request, cancellationToken);
            }
            }
            catch (SecurityTokenValidationException stvex)
            {
                // Signature, issuer, audience or lifetime failures arrive here; the block only
                // logs diagnostics and leaves statusCode at 401.
                statusCode = HttpStatusCode.Unauthorized;

                // Capturer le contexte de la requête pour le debug
                string clientIP = "";
                if (request.Properties.ContainsKey("MS_HttpContext"))
                {
                    var ctx = request.Properties["MS_HttpContext"] as HttpContextWrapper;
                    if (ctx != null) clientIP = ctx.Request.UserHostAddress;
                }

                string uri = request.RequestUri.ToString();
                int apiPos = uri.IndexOf("PreparationApi");
                if (apiPos != -1) uri = uri.Substring(apiPos + 15);

                // Log détaillé de l'erreur
                AjouteDebug("==== TOKEN VALIDATION FAILED ====");
                AjouteDebug("IP: " + clientIP + " URI: " + uri);
                AjouteDebug("Error: " + stvex.Message);
                if (stvex.InnerException != null) AjouteDebug("InnerException: " + stvex.InnerException.Message);
                AjouteDebug("Expected Issuer: " + System.Configuration.ConfigurationManager.AppSettings["issuer"]);
                AjouteDebug("Expected Audience: " + System.Configuration.ConfigurationManager.AppSettings["audience"]);

                // Essayer de lire le token pour voir son contenu
                if (!string.IsNullOrEmpty(token))
                {
                    // Tokens longer than 100 characters are shortened to their first 50 and last
                    // 20 characters, so a 300-character token logs as 73 characters; shorter
                    // tokens are logged whole.
                    string tokenPreview = token.Length > 100 ? token.Substring(0, 50) + "..." + token.Substring(token.Length - 20) : token;
                    AjouteDebug("Token preview: " + tokenPreview);
                    AjouteDebug("Token length: " + token.Length);

                    // Tenter de lire le token sans validation pour voir ses claims
                    try
                    {
                        var tokenHandler = new JwtSecurityTokenHandler();
                        if (tokenHandler.CanReadToken(token))
                        {
                            // ReadJwtToken decodes without checking the signature, so these claims
                            // can be compared with the expected issuer and audience logged above.
                            var jwt = tokenHandler.ReadJwtToken(token);
                            AjouteDebug("Token Issuer: " + jwt.Issuer);
                            AjouteDebug("Token Audience: " + string.Join(",", jwt.Audiences));
                            AjouteDebug("Token ValidFrom: " + jwt.ValidFrom);
                            AjouteDebug("Token ValidTo: " + jwt.ValidTo);
                        }
                        else
                        {
                            AjouteDebug("Token is NOT a valid JWT format!");
                        }
                    }
                    catch (Exception ex2)
                    {
                        AjouteDebug("Could not parse token as JWT: " + ex2.Message);
                    }
                }
                AjouteDebug("==================================");
            }
            catch (Exception ex)
            {
                // Other failures, such as certificate loading or HttpContext.Current being null,
                // become a 500.
                statusCode = HttpStatusCode.InternalServerError;
                AjouteDebug("!!!! token validation InternalServerError:" + ex.Message);
            }
            // Reached only on failure; clears the session's myViewBag entry before the error
            // response is produced.
            if (HttpContext.Current != null && HttpContext.Current.Session != null) HttpContext.Current.Session["myViewBag"] = null;
            // The configuration is captured here because the task body below runs on a pool thread
            // where HttpContext.Current is not available.
            configuration corsConfig = HttpContext.Current?.Application["Configuration"] as configuration;
            return Task<HttpResponseMessage>.Factory.StartNew(() =>
            {
                var response = new HttpResponseMessage(statusCode);
                // Ajouter les headers CORS pour les réponses d'erreur (pour que le navigateur puisse les voir)
                try
                {
                    // GetValues throws when there is no Origin header; the empty catch then
                    // returns the response without CORS headers.
                    string origin = request.Headers.GetValues("Origin").FirstOrDefault();
                    if (!string.IsNullOrEmpty(origin))
                    {
                        string corsOrigin = corsConfig?.corsOrigin ?? "";
                        // corsOrigin is a comma-separated list, e.g. "siteA, siteB" becomes two
                        // trimmed entries matched case-insensitively; an empty setting yields one
                        // empty entry, which never matches the non-empty origin.
                        var allowedOrigins = corsOrigin.Split(',').Select(o => o.Trim()).ToList();
                        if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                        {
                            response.Headers.Add("Access-Control-Allow-Origin", origin);
                            response.Headers.Add("Access-Control-Allow-Credentials", "true");
                        }
                    }
                }
                catch { }
                return response;
            });
        }

        private void AjouteDebug(string mes)
        {
            try
            {
                // The path is resolved on first use; if the configuration lookup fails, the
                // exception is swallowed, logfile stays empty and the next call retries.
                if (logfile == "")
                {
                    configuration c = HttpContext.Current.Application["Configuration"] as configuration;

                    logfile = c.applicationDir + "\\logAuth1.txt";

                }
                string path = logfile;

                StreamWriter sw;

                if (File.Exists(path))
                {
                    sw = File.AppendText(path);
                }
                else
                {
                    sw = File.CreateText(path);
                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Accepts a token only when it has an expiry later than the current UTC time, ignoring
        /// notBefore and allowing no clock skew; e.g. a token that expired one second ago returns
        /// false, which makes ValidateToken throw into the 401 path.
        /// </summary>
        public bool LifetimeValidator(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
        {

            if (expires != null)
            {
                if (DateTime.UtcNow < expires) return true;
            }
            return false;
        }
    }
}
