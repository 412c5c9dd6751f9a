using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;

namespace TelsaRa.Controllers;

/// <summary>
/// Authorized Settings global get/set API
/// -
/// In all requests the Header should contain the following fields: (Not needed for Authship Controller)
/// "Authorization: Bearer <>", where <> is the JWT access token that is provided
/// in response to authenticate API call.
/// </summary>
[ApiController]
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme)]
[Route("api/v1/[controller]")]
[TranslateResultToActionResult]
public class SettingsGlobalController(ISettingsGlobalService settingsGlobalService) : ControllerBase
{
    /// <summary>
    /// Returns the web API settings for the calling user's name and roles.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("SettingsGlobal")]
    [HttpGet("GetWebApiSettings")]
    public async Task<Result<Basic, AppErrors>> GetWebApiSettings(
        string? version,
        CancellationToken ct)
    {
        // With no NameId claim this throws instead of giving 401.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        var disctinctionName = nameClaim.Value;
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        // This initial value never reaches the service, because FindAll never returns null. A user
        // without roles sends an empty array.
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }

        return await settingsGlobalService.GetWebApiSettings(disctinctionName, roles, version);
    }
}
