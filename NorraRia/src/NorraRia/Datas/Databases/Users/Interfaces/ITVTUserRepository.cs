using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Users;
using NorraRia.Datas.Databases.Users.Implementations;

namespace NorraRia.Datas.Databases.Users.Interfaces
{
    /// <summary>
    /// Taken from the public members of TVTUserRepository.
    /// </summary>
    public interface ITVTUserRepository
    {
        Task<List<TVTUser>> GetUserListAsync(int companyId, bool import, int id = 0, int type = 0, string nameForSearch = "");
        /// <summary>
        /// GetUserByNameAsync takes an email, and only its result is nullable; GetUserAsync and
        /// GetUserByIdAsync declare a non-null TVTUser.
        /// </summary>
        Task<TVTUser?> GetUserByNameAsync(string email);
        Task<TVTUser> GetUserAsync(string email, int mode = 0, int admin = 0);
        Task<TVTUser> GetUserByIdAsync(int id);
        Task<bool> UpdateUserAsync(TVTUser user);
        Task<bool> UpdateUserAPIKeyAsync(int userId, string AIApiKey);
        Task<bool> DeleteUserAsync(int id);
        Task<bool> AddUserAsync(TVTUser user, int company_ID);
        /// <summary>
        /// GetNameForSearch is the only synchronous member, and it accepts null for both arguments.
        /// </summary>
        string? GetNameForSearch(string? name, string? title);
    }
}
