using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Interfaces
{
    /// <summary>
    /// The labels of the ESL cloud (table SolumLabels), as SolumSyncService uses them.
    /// </summary>
    public interface ISolumLabelRepository
    {
        Task<SolumLabelModel?> GetByLabelCodeAsync(string labelCode);
        Task<int> CreateAsync(SolumLabelModel label);
        Task<bool> UpdateAsync(SolumLabelModel label);
        Task<int> DeleteLabelsNotInListAsync(int companyCompteur, List<string> labelCodes);
    }
}
