namespace TelsaRa
{
    public interface ISettingsGlobalService
    {
        Task<Result<Basic, AppErrors>> GetWebApiSettings(string disctinctionName, string[] roles, string version);
    }

    /// <summary>
    /// Web API settings of the signed-in user.
    /// </summary>
    public class Basic
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public int CompanyId { get; set; }
        public string[] Roles { get; set; }
    }
}
