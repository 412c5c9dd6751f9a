using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using TVTAppAPIServices;
using TVTAppAPIServices.Models.Request;

namespace TelsaRa.Controllers;

/// <summary>
/// Issues and refreshes JWT tokens. Login and refresh are not marked Authorize, so a client can
/// call them before it has a token.
/// </summary>
[ApiController]
[Route("api/v1/[controller]")]
public class AuthenticationController(IAuthenticationService authenticationService) : ControllerBase
{
    /// <summary>
    /// Host API for client connection
    /// </summary>
    /// <param name="version">Queried API Version</param>
    /// <returns>
    /// Returns 200 OK status code and the host address of the API if successful.
    /// </returns>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Connect")]
    [HttpGet("GetHost")]
    public async Task<IActionResult> GetHostAsync(string? version)
    {
        // The host and controller name are joined with nothing between them, and the version is
        // added after a slash. Example: host api.local with version 1 gives
        // "api.localAuthentication/1".
        return Ok(HttpContext.Request.Host.Value + this.ControllerContext.ActionDescriptor.RouteValues["controller"] + "/" + version);
    }

    /// <summary>
    /// Authenticate, the client gets JWT bearer tokens to be used in subsequent calls in future
    /// </summary>
    /// <param name="version">Queried API Version</param>
    /// <param name="credentials">Username and password</param>
    /// <returns>
    /// Returns 200 OK status code and the JWT bearer tokens if successful.
    /// Should provide the authentication credentials through the request body.
    /// </returns>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Connect")]
    [HttpPost("Authenticate")]
    public async Task<IActionResult> AuthenticateAsync(string? version,
        [FromBody] Credentials credentials)
    {
        // Both fields are trimmed before checking, so surrounding whitespace is ignored. A null
        // username or password throws rather than returning 401.
        var authenticatedUser = await authenticationService.AuthenticateAsync(credentials.Username.Trim(), credentials.Password.Trim());
        if (authenticatedUser is not null)
            return base.Ok(authenticatedUser);

        return new UnauthorizedObjectResult(new { Message = "Invalid Username/Password" });
    }

    /// <summary>
    /// Returns the NameId claim of the caller. With no Authorize attribute here, this only works if
    /// a token has been validated some other way.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Connect")]
    [HttpGet(Name = "PingUser")]
    public async Task<IActionResult> PingAsync(string? version)
    {
        // Without a non-empty NameId claim the reply is 401.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId);
        if (nameClaim is not null && !string.IsNullOrEmpty(nameClaim.Value))
            return base.Ok(nameClaim.Value);

        return new UnauthorizedObjectResult(new { Message = "Invalid Token" });
    }

    /// <summary>
    /// Generates a new set of bearer tokens (access and refresh) if provided old access and refresh tokens are valid and not expired.
    /// </summary>
    /// <param name="version">Queried API Version</param>
    /// <param name="refreshRequest">Old access token and refresh token</param>
    /// <returns>
    /// Returns 200 OK status code and new bearer tokens if successful.
    /// Should provide the request data like access token and refresh token through the request body.
    /// </returns>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Connect")]
    [HttpPost("Refresh")]
    public async Task<IActionResult> RefreshAsync(string? version,
        [FromBody] RefreshRequest refreshRequest)
    {
        // The service returns null when the token pair cannot be refreshed, and that becomes 401.
        var authenticatedUser = await authenticationService.RefreshAsync(refreshRequest);
        if (authenticatedUser is not null)
            return base.Ok(authenticatedUser);

        return new UnauthorizedObjectResult(new { Message = "Invalid Token" });
    }
}
