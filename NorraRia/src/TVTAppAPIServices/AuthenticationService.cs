using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Authentication.Interfaces;
using NorraRia.Models.Authentication;
using TVTAppAPIServices.Models.Request;

namespace TVTAppAPIServices
{
    /// <summary>
    /// Signs users of the users table in (email or name, password hashed in param3 by the core's helper) and answers a JWT
    /// access token and a refresh token kept in RefreshTokens.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly ILogger<AuthenticationService> _logger;
        private readonly string _connectionString;
        private readonly IUserRefreshTokenRepository _refreshTokenRepository;
        private readonly JwtSettings _jwtSettings;

        public AuthenticationService(ILogger<AuthenticationService> logger, ITVToolsConfiguration configuration,
            IUserRefreshTokenRepository refreshTokenRepository, JwtSettings jwtSettings)
        {
            _logger = logger;
            _connectionString = configuration.ConnectionString;
            _refreshTokenRepository = refreshTokenRepository;
            _jwtSettings = jwtSettings;
        }

        public static SymmetricSecurityKey GetSigningKey(JwtSettings settings)
        {
            // Hashing the setting with SHA-256 always gives a 32-byte key, whatever the setting's
            // length. Issuing and refresh both use this key, so changing the derivation
            // invalidates every outstanding token.
            return new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(settings.SigningKey ?? "")));
        }

        public async Task<AuthenticatedUser> AuthenticateAsync(string username, string password)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("SELECT Compteur, email, param3 FROM users WHERE users.email=@name OR users.Name=@name;", connection);
            command.Parameters.AddWithValue("@name", username);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                string stored = reader.IsDBNull(2) ? "" : reader.GetString(2);
                // An empty password is refused before any hashing; a null stored hash is checked
                // as an empty string.
                if (!string.IsNullOrEmpty(password) && new QuaviZo.Helper.helper().verifieHash(password, stored))
                {
                    int userId = reader.GetInt32(0);
                    // Falls back to the login name when the row has no email. This value becomes
                    // the NameId claim and the refresh row's UserEmail.
                    string email = reader.IsDBNull(1) || reader.GetString(1) == "" ? username : reader.GetString(1);
                    return await IssueTokensAsync(userId, email);
                }
            }
            // Reached both for an unknown user and for a wrong password, so callers get the same
            // null for either.
            _logger.LogInformation("Authentication refused for {User}", username);
            return null;
        }

        public async Task<AuthenticatedUser> RefreshAsync(RefreshRequest refreshRequest)
        {
            if (refreshRequest == null || string.IsNullOrEmpty(refreshRequest.AccessToken) || string.IsNullOrEmpty(refreshRequest.RefreshToken)) return null;
            // Lifetime is not validated, so an expired access token can still be traded.
            // Signature, issuer and audience are still checked.
            TokenValidationResult validation = await new JsonWebTokenHandler().ValidateTokenAsync(refreshRequest.AccessToken, new TokenValidationParameters
            {
                ValidIssuer = _jwtSettings.Issuer,
                ValidAudience = _jwtSettings.Audience,
                IssuerSigningKey = GetSigningKey(_jwtSettings),
                ValidateLifetime = false
            });
            if (!validation.IsValid) return null;
            string jwtId = validation.ClaimsIdentity.FindFirst(JwtRegisteredClaimNames.Jti)?.Value;
            UserRefreshToken stored = await _refreshTokenRepository.GetByTokenAsync(refreshRequest.RefreshToken);
            // The refresh token must be unrevoked, unexpired in UTC and bound to the presented
            // token's jti.
            if (stored == null || stored.IsRevoked || stored.ExpiresAt < DateTime.UtcNow || stored.JwtId != jwtId) return null;
            // Revoking before issuing makes each refresh token single-use. If issuing then fails,
            // the caller gets null and must sign in again.
            await _refreshTokenRepository.RevokeAsync(stored.Token);
            return await IssueTokensAsync(stored.UserId, stored.UserEmail);
        }

        private async Task<AuthenticatedUser> IssueTokensAsync(int userId, string email)
        {
            // A fresh jti per issue binds the new refresh row to this access token only.
            string jwtId = Guid.NewGuid().ToString();
            DateTime now = DateTime.UtcNow;
            // With AccessTokenMinutes = 15, a token issued at 10:00 UTC expires at 10:15 UTC.
            DateTime expires = now.AddMinutes(_jwtSettings.AccessTokenMinutes);
            string accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = _jwtSettings.Issuer,
                Audience = _jwtSettings.Audience,
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(JwtRegisteredClaimNames.NameId, email),
                    new Claim(JwtRegisteredClaimNames.Jti, jwtId),
                    new Claim("userId", userId.ToString())
                }),
                Expires = expires,
                SigningCredentials = new SigningCredentials(GetSigningKey(_jwtSettings), SecurityAlgorithms.HmacSha256)
            });
            UserRefreshToken refreshToken = new UserRefreshToken
            {
                Token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)),
                UserId = userId,
                UserEmail = email,
                IssuedAt = now,
                ExpiresAt = now.AddDays(_jwtSettings.RefreshTokenDays),
                JwtId = jwtId
            };
            // Answers null when the refresh row cannot be stored, so no access token leaves
            // without its refresh row.
            if (!await _refreshTokenRepository.CreateAsync(refreshToken)) return null;
            return new AuthenticatedUser { AccessToken = accessToken, RefreshToken = refreshToken.Token, ExpiresAt = expires };
        }
    }

    /// <summary>
    /// Web API settings: the signed-in user's row of the users table.
    /// </summary>
    public class SettingsGlobalService : TelsaRa.ISettingsGlobalService
    {
        private readonly string _connectionString;

        public SettingsGlobalService(ITVToolsConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        /// <summary>
        /// Looks up by email only, unlike AuthenticateAsync. disctinctionName must be the email,
        /// which is what the NameId claim carries.
        /// </summary>
        public async Task<TelsaRa.Result<TelsaRa.Basic, TelsaRa.AppErrors>> GetWebApiSettings(string disctinctionName, string[] roles, string version)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("SELECT Name, email, company_ID FROM users WHERE users.email=@email;", connection);
            command.Parameters.AddWithValue("@email", disctinctionName);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            // Only the first matching row is read; null columns answer "" or 0.
            if (!await reader.ReadAsync()) return TelsaRa.AppErrors.NotFound("Unknown user");
            return new TelsaRa.Basic
            {
                Name = reader.IsDBNull(0) ? "" : reader.GetString(0),
                Email = reader.IsDBNull(1) ? "" : reader.GetString(1),
                CompanyId = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                Roles = roles
            };
        }
    }
}
