using TVTools.Plugins.Interfaces.Models;

namespace TVTools.Plugins.Interfaces
{
    /// <summary>
    /// The items of the feed at the plug-in's stage (as the pipeline hands them, also the input),
    /// and the data the plug-ins leave for each other, by key.
    /// </summary>
    public partial class UniversalPluginContext
    {
        public List<PreviewItem> Items { get; set; }
        public Dictionary<string, object> PluginData { get; } = new Dictionary<string, object>();

        public void SetPluginData(string key, object value)
        {
            PluginData[key] = value;
        }
    }

    /// <summary>
    /// The names some plug-ins give their result's parts: ProcessedData is the output, Error the error.
    /// </summary>
    public partial class PluginResult
    {
        public string Message { get; set; }

        public object ProcessedData
        {
            get { return Output; }
            set { Output = value; }
        }

        public string Error
        {
            get { return ErrorMessage; }
            set { ErrorMessage = value; }
        }
    }

    /// <summary>
    /// What a plug-in says it handles: formats, content types, URL patterns, file extensions.
    /// </summary>
    public class PluginCapabilities
    {
        public HashSet<string> SupportedFormats { get; set; } = new HashSet<string>();
        public HashSet<string> SupportedContentTypes { get; set; } = new HashSet<string>();
        public List<string> SupportedUrlPatterns { get; set; } = new List<string>();
        public HashSet<string> SupportedFileExtensions { get; set; } = new HashSet<string>();
        public bool CanProcessRawData { get; set; }
        public bool AlwaysProcess { get; set; }
        public int ProcessingPriority { get; set; }
        public string Description { get; set; }
    }
}
