/*
 * Boots the Web API application and adapts each request to it. Settings come from config.xml in
 * the application root, merged with web.config appSettings: when the file is missing or a bool or
 * string setting differs, the old file is backed up, web.config values are copied in and a new
 * file is written. Requests under the api prefix get required session state. Cross-origin calls
 * are checked against the comma-separated corsOrigin list, preflights in BeginRequest and other
 * responses in EndRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using System.Web.SessionState;
using QuaviZo.sources;
using DorvoMex.Helper;

namespace DorvoMex
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        /// <summary>
        /// Built on first read and cached in the field below. The cache belongs to this
        /// HttpApplication object, and ASP.NET runs several of them, so each one loads and checks
        /// config.xml on its own first use. That first use needs HttpContext.Current for MapPath.
        /// </summary>
        internal configuration Configuration
        {
            get
            {
                if (_configuration == null)
                {
                    _configuration = GetConfiguration();
                }

                return _configuration;
            }
        }
        configuration _configuration = null;

        /// <summary>
        /// Failures inside the try are logged through AjouteDebug rather than thrown, and the
        /// configuration built so far is returned. Values absent from appSettings keep what
        /// config.xml held, because web.config is merged into the loaded settings. The backup is
        /// copied before write replaces the file.
        /// </summary>
        private configuration GetConfiguration()
        {
            configuration Configuration = new configuration();

            try
            {
                
                string appPath = HttpContext.Current.Server.MapPath("~/");
                string configPath = appPath + "\\config.xml";

                bool needsUpdate = false;

                // Charger la configuration existante
                configuration loadedConfig = Configuration.load(configPath);
                if (loadedConfig != null)
                {
                    Configuration = loadedConfig;
                    needsUpdate = CheckForWebConfigChanges(Configuration);
                }
                else
                {
                    // With no loaded file, a new configuration filled from web.config becomes the
                    // first config.xml.
                    needsUpdate = true;
                }

                // Mettre à jour depuis web.config si nécessaire
                if (needsUpdate)
                {
                    // Sauvegarder l'ancien config avant de le remplacer
                    if (loadedConfig != null && System.IO.File.Exists(configPath))
                    {
                        // The suffix is the local time as a 14-digit year-to-second stamp, so each
                        // update keeps its own backup. Overwrite is on, so a second update within
                        // the same second replaces that backup instead of throwing.
                        string backupPath = configPath + ".backup." + DateTime.Now.ToString("yyyyMMddHHmmss");
                        System.IO.File.Copy(configPath, backupPath, true);
                    }

                    UpdateConfigurationFromWebConfig(Configuration);
                    Configuration.write(configPath);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("Exception dans GetConfiguration: " + ex.Message);
            }

            return Configuration;
        }

        /// <summary>
        /// Reports a change at the first bool or string property whose same-named appSettings key
        /// exists and differs from the stored value; missing keys never count. The error property
        /// and class types other than string are skipped, and other value types are not compared.
        /// Example: a stored modeDebug of false and an appSettings value of "True" give true, since
        /// the text is lowercased first.
        /// </summary>
        private bool CheckForWebConfigChanges(configuration currentConfig)
        {
            bool hasChanged = false;

            foreach (var property in typeof(configuration).GetProperties())
            {
                if (property.Name == "error" || (property.PropertyType.IsClass && property.PropertyType != typeof(string)))
                    continue;

                string webConfigKey = property.Name;
                string webConfigValue = System.Configuration.ConfigurationManager.AppSettings[webConfigKey];

                if (webConfigValue != null)
                {
                    object currentValue = property.GetValue(currentConfig);

                    // Comparaison typée
                    if (property.PropertyType == typeof(bool))
                    {
                        bool webBoolValue = webConfigValue.ToLower() == "true";
                        if ((bool)currentValue != webBoolValue)
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                    else if (property.PropertyType == typeof(string))
                    {
                        if ((string)currentValue != webConfigValue)
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                }
            }

            return hasChanged;
        }


        /// <summary>
        /// A key missing from appSettings keeps the stored value through ??, but a key present with
        /// an empty value overwrites it with the empty string. Keep this list in step with the
        /// properties CheckForWebConfigChanges compares, or a differing key triggers a rewrite
        /// without being copied.
        /// </summary>
        private void UpdateConfigurationFromWebConfig(configuration config)
        {
            // Configuration générale
            config.corsOrigin = System.Configuration.ConfigurationManager.AppSettings["corsOrigin"] ?? config.corsOrigin;
            config.mediasDir = System.Configuration.ConfigurationManager.AppSettings["mediasDir"] ?? config.mediasDir;
            config.uploadMedias = System.Configuration.ConfigurationManager.AppSettings["uploadMedias"] ?? config.uploadMedias;
            config.mediasURL = System.Configuration.ConfigurationManager.AppSettings["mediasURL"] ?? config.mediasURL;
            config.tvslideDir = System.Configuration.ConfigurationManager.AppSettings["tvslideDir"] ?? config.tvslideDir;
            config.tvtslideURL = System.Configuration.ConfigurationManager.AppSettings["tvtslideURL"] ?? config.tvtslideURL;
            config.BraraLinDir = System.Configuration.ConfigurationManager.AppSettings["BraraLinDir"] ?? config.BraraLinDir;
            config.applicationDir = System.Configuration.ConfigurationManager.AppSettings["applicationDir"] ?? config.applicationDir;

            // Mode Debug (attention à la conversion)
            string modeDebugValue = System.Configuration.ConfigurationManager.AppSettings["modeDebug"];
            // Unlike the string settings, an empty modeDebug leaves the flag alone, while any
            // non-empty value other than true in any casing sets it false.
            if (!string.IsNullOrEmpty(modeDebugValue))
            {
                config.modeDebug = modeDebugValue.ToLower() == "true";
            }

            // JWT
            config.issuer = System.Configuration.ConfigurationManager.AppSettings["issuer"] ?? config.issuer;
            config.audience = System.Configuration.ConfigurationManager.AppSettings["audience"] ?? config.audience;
            config.secretKey = System.Configuration.ConfigurationManager.AppSettings["secretKey"] ?? config.secretKey;
            config.pfxName = System.Configuration.ConfigurationManager.AppSettings["pfxName"] ?? config.pfxName;

            // Office 365
            config.office365ClientId = System.Configuration.ConfigurationManager.AppSettings["office365ClientId"] ?? config.office365ClientId;
            config.office365Tenant = System.Configuration.ConfigurationManager.AppSettings["office365Tenant"] ?? config.office365Tenant;
            config.office365Authority = System.Configuration.ConfigurationManager.AppSettings["office365Authority"] ?? config.office365Authority;
            config.office365RedirectUri = System.Configuration.ConfigurationManager.AppSettings["office365RedirectUri"] ?? config.office365RedirectUri;

            // Google/YouTube
            config.youtubeApiKey = System.Configuration.ConfigurationManager.AppSettings["youtubeApiKey"] ?? config.youtubeApiKey;
            config.googleApiKey = System.Configuration.ConfigurationManager.AppSettings["googleApiKey"] ?? config.googleApiKey;
            config.googleSecreteId = System.Configuration.ConfigurationManager.AppSettings["googleSecreteId"] ?? config.googleSecreteId;

            // Réseaux sociaux
            config.facebookAppSecretKey = System.Configuration.ConfigurationManager.AppSettings["facebookAppSecretKey"] ?? config.facebookAppSecretKey;
            config.yammerClientId = System.Configuration.ConfigurationManager.AppSettings["yammerClientId"] ?? config.yammerClientId;
            config.instagramClientID = System.Configuration.ConfigurationManager.AppSettings["instagramClientID"] ?? config.instagramClientID;
            config.instagramClientSecret = System.Configuration.ConfigurationManager.AppSettings["instagramClientSecret"] ?? config.instagramClientSecret;
        }

        /// <summary>
        /// Runs once for the application; the configuration reaches Application state before
        /// WebApiConfig.Register sets up routes and handlers.
        /// </summary>
        protected void Application_Start()
        {
            // Store configuration in Application 
            Application["Configuration"] = this.Configuration;

            GlobalConfiguration.Configure(WebApiConfig.Register);

            // Vérifier tvslideDir après avoir stocké la configuration
            configuration config = HttpContext.Current.Application["Configuration"] as configuration;
            string tvplayerDir = config.applicationDir;
            string tvslideDir = System.IO.Path.GetDirectoryName(tvplayerDir);
        }

        /// <summary>
        /// Web API handlers get no session by default; asking for Required after authorization and
        /// before the handler runs makes session state load for paths under the api prefix.
        /// </summary>
        protected void Application_PostAuthorizeRequest()
        {
            if (IsWebApiRequest())
            {
                HttpContext.Current.SetSessionStateBehavior(SessionStateBehavior.Required);
            }
        }

        /// <summary>
        /// Mono's session module ignores SetSessionStateBehavior and gives session state only to a handler
        /// that implements IRequiresSessionState, so the Web API handler is wrapped in one that does.
        /// </summary>
        protected void Application_PostMapRequestHandler()
        {
            IHttpAsyncHandler handler = HttpContext.Current.Handler as IHttpAsyncHandler;
            // Only asynchronous handlers are wrapped, and one that already implements
            // IRequiresSessionState is left alone, so no handler is wrapped twice.
            if (IsWebApiRequest() && handler != null && !(handler is IRequiresSessionState))
                HttpContext.Current.Handler = new SessionHandler(handler);
        }

        /// <summary>
        /// Pure pass-through that exists for its IRequiresSessionState marker; every call goes
        /// unchanged to the wrapped handler. IsReusable is false because each wrapper holds one
        /// request's handler.
        /// </summary>
        private class SessionHandler : IHttpAsyncHandler, IRequiresSessionState
        {
            private readonly IHttpAsyncHandler inner;
            public SessionHandler(IHttpAsyncHandler inner) { this.inner = inner; }
            public bool IsReusable { get { return false; } }
            public void ProcessRequest(HttpContext context) { inner.ProcessRequest(context); }
            public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData) { return inner.BeginProcessRequest(context, cb, extraData); }
            public void EndProcessRequest(IAsyncResult result) { inner.EndProcessRequest(result); }
        }

        /// <summary>
        /// Answers CORS preflights itself, but only for an OPTIONS request whose Origin matches a
        /// corsOrigin entry; other OPTIONS requests continue through the normal pipeline without
        /// CORS headers.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            //Gérer le CORS manuellement
            if (HttpContext.Current.Request.HttpMethod == "OPTIONS")
            {
                string origin = HttpContext.Current.Request.Headers["Origin"];

                // Charger la configuration pour obtenir le corsOrigin
                if (!string.IsNullOrEmpty(origin))
                {
                    // Utiliser la configuration déjà chargée
                    string corsOrigin = this.Configuration?.corsOrigin ?? "";
                    List<string> allowedOrigins = corsOrigin.Split(',').Select(o => o.Trim()).ToList();

                    // Vérifier si l'origine de la requête est autorisée
                    if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                    {
                        // Ajouter les headers CORS
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Origin", origin);
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Headers", "Content-Type, Authorization, Accept, X-Requested-With");
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                        HttpContext.Current.Response.AddHeader("Access-Control-Max-Age", "86400"); // 24 heures

                        // Réponse directe pour les requêtes OPTIONS
                        HttpContext.Current.Response.StatusCode = 200;
                        // Ending here skips the Web API handler. EndRequest still runs, finds
                        // Access-Control-Allow-Origin already set and adds nothing more.
                        HttpContext.Current.Response.End();
                    }
                }
            }
        }

        /// <summary>
        /// For ordinary cross-origin responses from an allowed Origin, adds only the origin and
        /// credentials headers, and only when no Access-Control-Allow-Origin header is present yet.
        /// </summary>
        protected void Application_EndRequest(object sender, EventArgs e)
        {
            if (HttpContext.Current == null) HttpContext.Current = Context; // Mono ends async requests on a thread without it
            // Ajouter les headers CORS à toutes les réponses aussi
            string origin = HttpContext.Current.Request.Headers["Origin"];
            if (!string.IsNullOrEmpty(origin))
            {
                if (HttpContext.Current.Response.Headers["Access-Control-Allow-Origin"] == null)
                {
                    string corsOrigin = this.Configuration?.corsOrigin ?? "";
                    List<string> allowedOrigins = corsOrigin.Split(',').Select(o => o.Trim()).ToList();

                    if (allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
                    {
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Origin", origin);
                        HttpContext.Current.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                    }
                }
            }
        }

        /// <summary>
        /// Appends a line of local time, a colon and the message to a fixed log file, creating the
        /// file when absent. Every exception, such as a missing directory, is swallowed so logging
        /// never breaks the caller.
        /// </summary>
        private void AjouteDebug(string mes)
        {
            try
            {
                System.IO.StreamWriter sw;
                string fi = @"c:\braralin\webaccessAPI\LogGlobal.txt";
                if (System.IO.File.Exists(fi) == true)
                    sw = System.IO.File.AppendText(fi);
                else
                    sw = System.IO.File.CreateText(fi);

                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares the app-relative path, for example ~/api/employee/5, with the ~/api prefix from
        /// WebApiConfig. The test is case-sensitive, so ~/API/employee does not count.
        /// </summary>
        private bool IsWebApiRequest()
        {
            return HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath.StartsWith(WebApiConfig.UrlPrefixRelative);
        }

        private static int _activeRequests = 0;
    }
}
