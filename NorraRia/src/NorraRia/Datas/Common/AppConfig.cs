using QuaviZo.sources;

namespace NorraRia.Datas.Common
{
    /// <summary>
    /// The application's configuration (folders and URLs of the medias, the application folder, the
    /// secrets of config.xml's time), set at start by AddMediaServices from appsettings.json.
    /// </summary>
    public static class AppConfig
    {
        public static configuration Configuration { get; set; }
    }
}
