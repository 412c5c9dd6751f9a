using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Authentication;
using NorraRia.Datas.Databases.Authentication.Implementations;

namespace NorraRia.Datas.Databases.Authentication.Interfaces
{
    /// <summary>
    /// Taken from the public members of UserRefreshTokenRepository.
    /// </summary>
    public interface IUserRefreshTokenRepository
    {
        Task<bool> CreateAsync(UserRefreshToken token);
        /// <summary>
        /// Both lookups return null when no row matches.
        /// </summary>
        Task<UserRefreshToken?> GetByTokenAsync(string token);
        Task<UserRefreshToken?> GetByJwtIdAsync(string jwtId);
        Task<bool> RevokeAsync(string token);
        /// <summary>
        /// RevokeAsync reports a bool per token. Revoking all tokens of a user returns an int.
        /// </summary>
        Task<int> RevokeAllForUserAsync(int userId);
        Task<List<UserRefreshToken>> GetActiveTokensForUserAsync(int userId);
        Task<int> DeleteExpiredAsync();
    }
}
