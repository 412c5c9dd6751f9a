/*
 * Sets up MVC routing at application start: requests for .axd handlers are left alone, and every
 * other path maps to controller/action/id, defaulting to Home/Index with id optional.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace TVTUploader {
    public class MvcApplication : HttpApplication {
        protected void Application_Start() {
            RegisterRoutes(RouteTable.Routes);
        }

        public static void RegisterRoutes(RouteCollection routes) {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
