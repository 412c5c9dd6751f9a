using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Implementations;

namespace NorraRia.Datas.Databases.JournalModif.Interfaces
{
    /// <summary>
    /// Taken from the public members of JournalModifRepository.
    /// </summary>
    public interface IJournalModifRepository
    {
        Task CleanJournalModifAsync(int numID, int type);
        Task FinChangementPourMediaItemAsync(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user);
        /// <summary>
        /// The change lookups take a machine id and a DateTime cut-off.
        /// </summary>
        Task<string> VerifieChangementPourMediaItemAsync(int IDMachine, int numID, int type, DateTime dt);
        Task<bool> ChercheChangementsBoolAsync(int IDMachine, DateTime dt);
        /// <summary>
        /// The result is nullable, so callers handle null as well as an empty list.
        /// </summary>
        Task<List<changementsBase>?> ChercheChangementsAsync(int IDMachine, DateTime dt);
        Task CreateNewJobAsync(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0);
        Task<List<encodeJob>?> GetEncodeJobsAsync();
    }
}
