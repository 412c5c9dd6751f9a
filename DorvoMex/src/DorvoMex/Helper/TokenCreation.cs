using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// A user or device JWT as the controller's token issuers make it.
    /// </summary>
    public class TokenCreation
    {
        public string Token { get; set; }
        public string guid { get; set; }
        public DateTime expires { get; set; }
    }

    /// <summary>
    /// What a login answers: the access token, its expiry and the refresh token.
    /// </summary>
    public class TokenResponse
    {
        public string Token { get; set; }
        public DateTime expires { get; set; }
        public string RefreshToken { get; set; }
    }

    /// <summary>
    /// Body of Deconnexion: the refresh token to revoke, or all of the user's sessions.
    /// </summary>
    public class LogoutRequest
    {
        public string RefreshToken { get; set; }
        public bool? RevokeAllSessions { get; set; }
    }
}
