using NorraRia.Models.Users;

namespace SybeVik.Services
{
    /// <summary>
    /// Journal of the admin pages' accesses (granted or refused).
    /// </summary>
    public class AdminSecurityService
    {
        private readonly ILogger<AdminSecurityService> _logger;

        public AdminSecurityService(ILogger<AdminSecurityService> logger)
        {
            _logger = logger;
        }

        public void LogAdminAccess(TVTUser user, string page)
        {
            _logger.LogInformation($"[AdminAccess] {user?.email} (ID:{user?.Compteur}) {page}");
        }
    }
}
