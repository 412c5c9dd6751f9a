using TVTAppAPIServices.Models.Request;

namespace TVTAppAPIServices
{
    public interface IAuthenticationService
    {
        Task<AuthenticatedUser> AuthenticateAsync(string username, string password);
        Task<AuthenticatedUser> RefreshAsync(RefreshRequest refreshRequest);
    }

    /// <summary>
    /// The bearer tokens answered to a signed-in client.
    /// </summary>
    public class AuthenticatedUser
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    /// <summary>
    /// Settings of the tokens (section "Jwt" of appsettings.json).
    /// </summary>
    public class JwtSettings
    {
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public string SigningKey { get; set; }
        public int AccessTokenMinutes { get; set; } = 30;
        public int RefreshTokenDays { get; set; } = 7;
    }
}
