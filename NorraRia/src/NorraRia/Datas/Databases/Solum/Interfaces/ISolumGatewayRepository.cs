using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ISolumGatewayRepository
    {
        /// <summary>
        /// GetByIdAsync and GetByGatewayCodeAsync may return null, so callers must check the
        /// result.
        /// </summary>
        Task<SolumGatewayModel?> GetByIdAsync(int compteur);
        /// <summary>
        /// A gateway is found by a single gatewayCode, and ExistsAsync takes that same single code.
        /// </summary>
        Task<SolumGatewayModel?> GetByGatewayCodeAsync(string gatewayCode);
        Task<List<SolumGatewayModel>> GetAllAsync();
        Task<List<SolumGatewayModel>> GetByCompanyAsync(int companyCompteur);
        Task<List<SolumGatewayModel>> GetOnlineGatewaysAsync(int companyCompteur);
        Task<int> CreateAsync(SolumGatewayModel gateway);
        Task<bool> UpdateAsync(SolumGatewayModel gateway);
        Task<bool> DeleteAsync(int compteur);
        Task<bool> ExistsAsync(string gatewayCode);
        Task<int> CountByCompanyAsync(int companyCompteur);
    }
}
