using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of LicenseService.
    /// </summary>
    public interface ILicenseService
    {
        Task<string> CheckLicenseLimitsAsync(int level);
        Task<List<TVTServiceLicence>> LoadLicensesAsync();
        /// <summary>
        /// The result carries ErrorMessage, so a failed parse can come back as a value rather than
        /// an exception.
        /// </summary>
        Task<MatruDataResult> ParseLicenseKeyAsync(string key);
        Task<string> RequestCloudLicenseInfoAsync(string licenseData);
        Task<DateTime?> GetLicenseExpirationDateAsync(string key);
        Task<bool> IsLicenseValidAsync(string key);
    }
}
