namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Texts of the pages and messages by key; the code gives the default text beside each key.
    /// </summary>
    public interface ILocalizationService
    {
        string GetString(string key, string defaultValue = null);
        string GetStringOrDefault(string key, string defaultValue);
        string CurrentLanguage { get; }
        Dictionary<string, string> GetSupportedLanguages();
        Task SetLanguageAsync(string language);
    }
}
