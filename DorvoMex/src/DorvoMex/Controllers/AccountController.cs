/*
 * Web API controller under the api/Account route prefix; it defines no actions.
 */
using System.Web.Http;
using Google.Apis.Auth.OAuth2;

namespace DorvoMex.Controllers
{
    [RoutePrefix("api/Account")]
    public class AccountController : ApiController
    {
        public AccountController()
        {

        }



    }
}
