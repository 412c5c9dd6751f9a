/*
 * Exposes read-only building endpoints under api/v1/Building, and every call needs a JWT bearer
 * token. Each action takes the NameId claim and the role claim values from the token and forwards
 * them to IBuildingService with the requested ids and the version value. The attribute on the
 * class turns the returned Result into the HTTP response. The actions differ only in the service
 * method they call and the ids they pass.
 */
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.JsonWebTokens;
using TVTAppAPIServices.Models.Building;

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
public class BuildingController(IBuildingService buildingService) : ControllerBase
{
    /// <summary>
    /// GET Sites lists the buildings of one booking element, passing bookingElt straight to the
    /// service.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Building")]
    [HttpGet("Sites")]
    public async Task<Result<Notifications?, AppErrors>> GetAllBuildings(
        string? version,
        int bookingElt,
        CancellationToken ct)
    {
        // A token without a NameId claim throws here, before the service is called, rather than
        // producing an authorization result.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");
        
        // disctinctionName is the claim's raw value and is passed as is, so an empty value still
        // reaches the service.
        var disctinctionName = nameClaim.Value;
        // All role claims are collected, so a user with several roles sends each of them.
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }
        // Name and roles go to the service with bookingElt. This controller applies no check
        // beyond the class-level token requirement.
        return await buildingService.GetAllByBookingId(disctinctionName, roles, bookingElt, version);
    }

    /// <summary>
    /// GET Site returns one building by buildingId.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Building")]
    [HttpGet("Site")]
    public async Task<Result<Batiment?, AppErrors>> GetBuilding(
        string? version,
        int buildingId,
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
        
        // Same claim extraction as GetAllBuildings; only the service method and the id differ.
        return await buildingService.GetById(disctinctionName, roles, buildingId, version);
    }

    /// <summary>
    /// GET Status returns the status of one building by buildingId.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Building")]
    [HttpGet("Status")]
    public async Task<Result<BatimentStatus?, AppErrors>> GetBuildingStatus(
        string? version,
        int buildingId,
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
        
        return await buildingService.GetBatimentStatus(disctinctionName, roles, buildingId, version);
    }

    /// <summary>
    /// GET Floor needs both buildingId and floorId, passed in that order after the roles.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Building")]
    [HttpGet("Floor")]
    public async Task<Result<Floor?, AppErrors>> GetFloor(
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
        
        // The version is passed last, after both ids.
        return await buildingService.GetFloorById(disctinctionName, roles, buildingId, floorId, version);
    }

    /// <summary>
    /// GET Room passes buildingId and then roomId to the service.
    /// </summary>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Building")]
    [HttpGet("Room")]
    public async Task<Result<Room?, AppErrors>> GetRoom(
        string? version,
        int buildingId,
        int roomId,
        CancellationToken ct)
    {
        // Throws when the NameId claim is absent, as every action here does.
        var nameClaim = User.Claims.FirstOrDefault(c => c.Type == JwtRegisteredClaimNames.NameId) ?? throw new ArgumentNullException("nameClaim");

        var disctinctionName = nameClaim.Value;
        var roleClaimTypes = User.FindAll(ClaimTypes.Role);
        var roles = new string[] { "" };
        if (roleClaimTypes != null)
        {
            roles = roleClaimTypes.Select(c => c.Value).ToArray();
        }
        
        return await buildingService.GetRoomById(disctinctionName, roles, buildingId, roomId, version);
    }
}
