namespace NorraRia.Models.RSS
{
    /// <summary>
    /// Warnings (the feed stays valid) and what the checks saw (feed type, item count ...).
    /// </summary>
    public partial class RssValidationResult
    {
        public Dictionary<string, string> Warnings { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, object> Details { get; set; } = new Dictionary<string, object>();

        public void AddWarning(string code, string message)
        {
            Warnings[code] = message;
        }
    }
}
