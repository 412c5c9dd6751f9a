using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Implementations;

namespace NorraRia.Datas.Databases.Users.Interfaces
{
    /// <summary>
    /// Taken from the public members of TVTUserProfilePersonaliseRepository.
    /// </summary>
    public interface ITVTUserProfilePersonaliseRepository
    {
        Task<List<TVTUserProfilePersonalise>> GetAllAsync();
        Task UpdateAsync(TVTUserProfilePersonalise profile);
        /// <summary>
        /// CreateAsync takes the profile as a string plus its name and returns an int, while
        /// UpdateAsync takes a whole TVTUserProfilePersonalise.
        /// </summary>
        Task<int> CreateAsync(string profile, string profileName);
        Task DeleteAsync(int id);
    }
}
