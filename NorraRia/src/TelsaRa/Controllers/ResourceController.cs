/*
 * Serves resource lists for a building, floor or room under api/v1/Resource, and each call needs a
 * JWT bearer token. Each action reads the NameId claim, which must exist, and all role claim
 * values, then forwards them with the ids and version to IResourceService. The class attribute
 * turns the returned Result into the response.
 */
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using TVTAppAPIServices.Models.Resources;

namespace TelsaRa.Controllers;

/// <summary>
/// Authorized Resource API
/// -
/// In all requests the Header should contain the following fields: (Not needed for Authship Controller)
/// "Authorization: Bearer <>", where <> is the JWT access token that is provided
/// in response to authenticate API call.
/// </summary>
[ApiController]
[Authorize(AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme)]
[Route("api/v1/[controller]")]
[TranslateResultToActionResult]
public class ResourceController(IResourceService resourceService) : ControllerBase
{
    /// <summary>
    /// GET Building returns the resources of one building by buildingId.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Resource")]
    [HttpGet("Building")]
    public async Task<Result<Ressource, AppErrors>> GetAllBuildingResource(
        string? version,
        int buildingId,
        CancellationToken ct)
    {
        // A missing NameId claim throws before any service call.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        var disctinctionName = nameClaim.Value;
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }
        return await resourceService.GetAllBuildingResource(disctinctionName, roles, buildingId, version);
    }

    /// <summary>
    /// GET Floor sends buildingId and floorId, in that order, after the roles.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Resource")]
    [HttpGet("Floor")]
    public async Task<Result<Ressource, AppErrors>> GetAllFloorResource(
        string? version,
        int buildingId,
        int floorId,
        CancellationToken ct)
    {
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        var disctinctionName = nameClaim.Value;
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }
        return await resourceService.GetAllFloorResource(disctinctionName, roles, buildingId, floorId, version);
    }

    /// <summary>
    /// GET Room forwards buildingId and roomId to the service.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Resource")]
    [HttpGet("Room")]
    public async Task<Result<Ressource, AppErrors>> GetAllRoomResource(
        string? version,
        int buildingId,
        int floorId,
        int roomId,
        CancellationToken ct)
    {
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        var disctinctionName = nameClaim.Value;
        // Each role claim value goes to the service alongside the name.
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }
        return await resourceService.GetAllRoomResource(disctinctionName, roles, buildingId, roomId, version);
    }
}
