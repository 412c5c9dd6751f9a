/*
 * Registers the Web API pipeline: XML output for Employee through a custom serializer, two message
 * handlers, and attribute plus convention routes under the api prefix that IsWebApiRequest also
 * checks.
 */
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex
{
    public static class WebApiConfig
    {
        public static string UrlPrefix { get { return "api"; } }
        public static string UrlPrefixRelative { get { return "~/api"; } }

        public static void Register(HttpConfiguration config)
        {
            var org = new DorvoMex.Models.Employee();
            config.Formatters.XmlFormatter.SetSerializer<DorvoMex.Models.Employee>(new GenericSerializer(org));
            config.Formatters.XmlFormatter.UseXmlSerializer = true;

            // Handlers run in the order added, so token validation sees each request before the
            // logging handler does.
            config.MessageHandlers.Add(new DorvoMex.Helper.TokenValidationHandler());
            // Notes every request in logAuth.txt of the application folder.
            config.MessageHandlers.Add(new DorvoMex.Helper.CustomLogHandler());

            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

        }
    }
}
