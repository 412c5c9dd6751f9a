namespace NorraRia.Models.Authentication
{
    /// <summary>
    /// A row of RefreshTokens.
    /// </summary>
    public class UserRefreshToken
    {
        public int Id { get; set; }
        public string Token { get; set; }
        public int UserId { get; set; }
        public string UserEmail { get; set; }
        public DateTime IssuedAt { get; set; }
        /// <summary>
        /// Set from DateTime.UtcNow and compared against it in RefreshAsync, so it holds UTC.
        /// </summary>
        public DateTime ExpiresAt { get; set; }
        public bool IsRevoked { get; set; }
        public string DeviceInfo { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// RefreshAsync accepts this row only when it equals the jti claim of the presented access
        /// token.
        /// </summary>
        public string JwtId { get; set; }
        public bool IsTrustedDevice { get; set; }
        public string LogasEmail { get; set; }
    }
}
