using System.Web.Http;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using static DorvoMex.Controllers.PreparationApiController;
using Google.Apis.Auth.OAuth2;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// Every action of this controller is routed under api/Account.
    /// </summary>
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        /// <summary>
        /// The constructor does nothing.
        /// </summary>
        public AccountController()
        {

        }



    }
}
