using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;

namespace TelsaRa.Controllers;

/// <summary>
/// Creates a fresh RSA key pair on every call. It has no Authorize attribute.
/// </summary>
[Route("api/v1/[controller]")]
public class KeysController : Controller
{
    /// <summary>
    /// Generates the Private and Public RSA keys in XML format
    /// </summary>
    /// <param name="version">Queried API Version</param>
    /// <returns>
    /// Returns 200 OK status code and Private and Public XML format RSA keys if successful.
    /// Useful when together with JWT access tokens, only for testing purpose.
    /// </returns>
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status501NotImplemented)]
    [Tags("Keys")]
    [HttpGet("GetKeys")]
    public IActionResult GetKeys(string? version)
    {
        try
        {
            using RSACryptoServiceProvider provider = new(AsymmetricSignatureProvider.DefaultMinimumAsymmetricKeySizeInBitsForSigningMap[SecurityAlgorithms.RsaSha256]);
            // The reply is the private key XML, then a pipe, then the public key XML. A caller
            // splits it on the first '|'.
            return Ok(provider.ToXmlString(true) + "|" + provider.ToXmlString(false));
        }
        catch (Exception e)
        {
            // Any failure is returned as 404 carrying the exception message.
            return NotFound(e.Message);
        }
    }
}
