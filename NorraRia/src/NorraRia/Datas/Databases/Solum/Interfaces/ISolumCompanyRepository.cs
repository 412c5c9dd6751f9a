using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ISolumCompanyRepository
    {
        /// <summary>
        /// GetByIdAsync and GetByCodesAsync may return null, so callers must check the result
        /// before use.
        /// </summary>
        Task<SolumCompanyModel?> GetByIdAsync(int compteur);
        /// <summary>
        /// A company is found by the pair companyCode and storeCode, and ExistsAsync takes the same
        /// pair.
        /// </summary>
        Task<SolumCompanyModel?> GetByCodesAsync(string companyCode, string storeCode);
        Task<List<SolumCompanyModel>> GetAllAsync();
        Task<List<SolumCompanyModel>> GetAllActiveAsync();
        Task<List<SolumCompanyModel>> GetByCompanyCodeAsync(string companyCode);
        Task<int> CreateAsync(SolumCompanyModel company);
        Task<bool> UpdateAsync(SolumCompanyModel company);
        Task<bool> DeleteAsync(int compteur);
        Task<bool> ExistsAsync(string companyCode, string storeCode);
        Task<int> CountAllAsync();
    }
}
