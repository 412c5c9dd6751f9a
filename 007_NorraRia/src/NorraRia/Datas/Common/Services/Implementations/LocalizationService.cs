using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Texts by key from the "Localization" section of the settings; the code's default text
    /// when the key is not set there.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly IConfiguration _configuration;

        public LocalizationService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public string GetString(string key, string defaultValue)
        {
            var text = _configuration?.GetSection("Localization")[key];
            return string.IsNullOrEmpty(text) ? defaultValue : text;
        }

        public string GetStringOrDefault(string key, string defaultValue)
        {
            return GetString(key, defaultValue);
        }
    }
}
