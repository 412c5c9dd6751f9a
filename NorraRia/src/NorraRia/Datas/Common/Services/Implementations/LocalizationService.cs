using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Texts by key from the "Localization" section of the settings (Localization:lang:key, then
    /// Localization:key); the code's default text when the key is not set there. One language per
    /// scope (a user's circuit): the address's lang (LanguageSelector's ?lang=xx), kept in the "lang" cookie
    /// for the pages that follow, else the cookie's, else Localization:DefaultLanguage.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IConfiguration _configuration;

        public LocalizationService(IConfiguration configuration, IHttpContextAccessor httpContextAccessor = null)
        {
            _configuration = configuration;
            CurrentLanguage = configuration?["Localization:DefaultLanguage"] ?? "fr";
            HttpContext context = httpContextAccessor?.HttpContext;
            string language = context?.Request.Query["lang"].FirstOrDefault();
            if (!string.IsNullOrEmpty(language) && GetSupportedLanguages().ContainsKey(language))
            {
                context.Response.Cookies.Append("lang", language);
            }
            SetLanguageAsync(language ?? context?.Request.Cookies["lang"] ?? CurrentLanguage);
        }

        public string CurrentLanguage { get; private set; }

        public Dictionary<string, string> GetSupportedLanguages()
        {
            var languages = _configuration?.GetSection("Localization:SupportedLanguages").GetChildren().ToDictionary(c => c.Key, c => c.Value);
            return languages != null && languages.Count > 0 ? languages : new Dictionary<string, string> { ["fr"] = "Français", ["en"] = "English" };
        }

        public Task SetLanguageAsync(string language)
        {
            if (GetSupportedLanguages().ContainsKey(language))
            {
                CurrentLanguage = language;
            }
            return Task.CompletedTask;
        }

        public string GetString(string key, string defaultValue = null)
        {
            var text = _configuration?.GetSection("Localization:" + CurrentLanguage)[key] ?? _configuration?.GetSection("Localization")[key];
            return string.IsNullOrEmpty(text) ? (defaultValue ?? key) : text;
        }

        public string GetStringOrDefault(string key, string defaultValue)
        {
            return GetString(key, defaultValue);
        }
    }
}
