/*
 * Exposes notification and page-fault endpoints under api/v1/Notification behind JWT bearer
 * authentication. Each request goes to INotificationService, and the class attribute maps the
 * returned Result to an HTTP response. Listing notifications sends the caller's NameId value and
 * roles, closing and fixing send only the NameId value, and the form and validation calls send
 * just the posted page fault and the version.
 */
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;

namespace TelsaRa.Controllers;

/// <summary>
/// Authorized Control room actions API
/// -
/// In all requests the Header should contain the following fields: (Not needed for Authship Controller)
/// "Authorization: Bearer <>", where <> is the JWT access token that is provided
/// in response to authenticate API call.
/// </summary>
[ApiController]
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme)]
[Route("api/v1/[controller]")]
[TranslateResultToActionResult]
public class NotificationController(INotificationService notificationService) : ControllerBase
{
    /// <summary>
    /// GET on the controller root lists the notifications for one booking element.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("ControlRoomActions")]
    [HttpGet("")]
    public async Task<Result<Notifications?, AppErrors>> GetAllNotifications(
        string? version,
        int bookingElt,
        CancellationToken ct)
    {
        // Throws when the token has no NameId claim, so the request fails before reaching the
        // service.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        var disctinctionName = nameClaim.Value;
        // Every role claim value is collected and forwarded with the name.
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }

        return await notificationService.GetAllNotifications(disctinctionName, roles, bookingElt, version);
    }

    /// <summary>
    /// Under ApiController, the complex PageFault parameter binds from the request body.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("ControlRoomActions")]
    [HttpPost("PageFaultForm")]
    public async Task<Result<bool, AppErrors>> PageFaultForm(
        string? version,
        PageFault pageFault,
        CancellationToken ct)
    {
        // No claim is read here; the service receives only the posted data and the version.
        return await notificationService.PageFaultForm(pageFault, version);
    }

    /// <summary>
    /// Same shape as PageFaultForm, calling the validation method instead.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("ControlRoomActions")]
    [HttpPost("PageFaultValidation")]
    public async Task<Result<bool, AppErrors>> PageFaultValidation(
        string? version,
        PageFault pageFault,
        CancellationToken ct)
    {
        return await notificationService.PageFaultValidation(pageFault, version);
    }

    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("ControlRoomActions")]
    [HttpPost("PageFaultClose")]
    public async Task<Result<bool, AppErrors>> PageFaultClose(
        string? version,
        int id,
        CancellationToken ct)
    {
        // Passes the NameId value but no roles to the service.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");

        var disctinctionName = nameClaim.Value;
        return await notificationService.PageFaultClose(id, disctinctionName, version);
    }

    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("ControlRoomActions")]
    [HttpPost("PageFaultFix")]
    public async Task<Result<bool, AppErrors>> PageFaultFix(
        string? version,
        int id,
        bool closed,
        CancellationToken ct)
    {
        // Like PageFaultClose, this action needs the NameId claim and throws without it.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");

        var disctinctionName = nameClaim.Value;

        // The closed flag goes last, after version, which differs from the order of this action's
        // own parameters.
        return await notificationService.PageFaultFix(id, disctinctionName, version, closed);
    }
}
