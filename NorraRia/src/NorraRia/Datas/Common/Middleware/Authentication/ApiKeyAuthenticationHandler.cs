/*
 * Authenticates a request by its X-API-Key header, looking the key up through the user repository
 * and building a claims principal from the returned user. Requests that carry an X-DataHub-API-Key
 * header, or no usable X-API-Key, get NoResult, so this scheme neither accepts nor rejects them.
 * An unknown key or any exception during lookup gives Fail. On success the user object is also
 * placed in Context.Items["TVTUser"] for later code in the same request.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Common.Middleware.Authentication;

public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    private const string ApiKeyHeaderName = "X-API-Key";
    private readonly ITVTUserRepository _userService;
    private readonly ILogger<ApiKeyAuthenticationHandler> _logger;

    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        ITVTUserRepository userService)
        : base(options, logger, encoder)
    {
        _userService = userService;
        _logger = logger.CreateLogger<ApiKeyAuthenticationHandler>();
    }

    /// <summary>
    /// The DataHub check runs before the X-API-Key check, so a request carrying both headers is
    /// never authenticated by this handler.
    /// </summary>
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        // Skip if this is a DataHub request
        if (Request.Headers.ContainsKey("X-DataHub-API-Key"))
        {
            return AuthenticateResult.NoResult();
        }

        // Check if the API key header exists
        if (!Request.Headers.TryGetValue(ApiKeyHeaderName, out var apiKeyHeaderValues))
        {
            return AuthenticateResult.NoResult();
        }
        _logger.LogInformation("ApiKeyAuthenticationHandler:P1");
        // Only the first value of the header is used; a present but empty value is treated like a
        // missing header (NoResult), not as a failure.
        var providedApiKey = apiKeyHeaderValues.FirstOrDefault();
        if (string.IsNullOrEmpty(providedApiKey))
        {
            return AuthenticateResult.NoResult();
        }
        try
        {
            // Validate the API key against your database
            _logger.LogInformation("ApiKeyAuthenticationHandler:P2");
            // The raw header value is the lookup argument; a null user means the key matched
            // nobody and the request fails.
            var user = await _userService.GetUserAsync(providedApiKey);
            if (user == null)
            {
                _logger.LogInformation("ApiKeyAuthenticationHandler:P3 no user");
                return AuthenticateResult.Fail("Invalid API key");
            }
            // Charger le solde d'arguments
            user.putArgument();

            // Create claims for the authenticated user
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.NameIdentifier, user.Compteur.ToString()),
                new Claim(ClaimTypes.Name, user.email),
                new Claim("AIAccess", "true") // Marquage pour identifier l'accès AI
            };
            _logger.LogInformation("ApiKeyAuthenticationHandler: Scheme.Name="+ Scheme.Name);
            // A non-empty authentication type makes the identity report IsAuthenticated as true;
            // the claims carry the user's Compteur as NameIdentifier and email as Name.
            var identity = new ClaimsIdentity(claims, "ApiKey");
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, Scheme.Name);
            
            // Stockage de l'utilisateur dans HttpContext.Items pour un accès facile par les contrôleurs
            Context.Items["TVTUser"] = user;
            _logger.LogInformation("ApiKeyAuthenticationHandler:P4 all is oK for now");
            // Context.Items is set before Success is returned, so anything reading "TVTUser" later
            // in this request finds the same user object.
            return AuthenticateResult.Success(ticket);
        }
        catch (Exception ex)
        {
            // Any exception in the try block, whether from the repository, putArgument or claim
            // building, is logged and turned into a generic Fail.
            _logger.LogError(ex, "Error authenticating API key");
            return AuthenticateResult.Fail("Authentication failed");
        }
    }
}
