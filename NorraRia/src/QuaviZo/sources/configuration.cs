using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The web application's settings (config.xml of the application root in the other back ends).
    /// </summary>
    public class configuration
    {
        public string mediasDir { get; set; } = "";
        public string mediasURL { get; set; } = "";
        public string tvslideDir { get; set; } = "";
        public string tvtslideURL { get; set; } = "";
        public string BraraLinDir { get; set; } = "";
        public string applicationDir { get; set; } = "";

        public string secretKey { get; set; } = "";
        public string youtubeApiKey { get; set; } = "";
        public string googleApiKey { get; set; } = "";
        public string googleSecreteId { get; set; } = "";
        public string facebookAppSecretKey { get; set; } = "";
        public string yammerClientId { get; set; } = "";
        public string instagramClientID { get; set; } = "";
        public string instagramClientSecret { get; set; } = "";
        public string office365ClientId { get; set; } = "";
        public string office365Tenant { get; set; } = "";
    }

    /// <summary>
    /// configSecret.xml beside the application: the secrets while they are not yet in the environment.
    /// </summary>
    public class configurationSecret
    {
        public string secretKey { get; set; } = "";
        public string youtubeApiKey { get; set; } = "";
        public string googleApiKey { get; set; } = "";
        public string googleSecreteId { get; set; } = "";
        public string facebookAppSecretKey { get; set; } = "";
        public string yammerClientId { get; set; } = "";
        public string instagramClientID { get; set; } = "";
        public string instagramClientSecret { get; set; } = "";
        public string office365ClientId { get; set; } = "";
        public string office365Tenant { get; set; } = "";
        public string dataHubApiKey { get; set; } = "";
        public string rssAppApiKey { get; set; } = "";

        /// <summary>
        /// configSecret.xml of the application folder, or null when there is none or it can't be read.
        /// </summary>
        public static configurationSecret TryLoadFromAppDirectory()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "configSecret.xml");
            if (!File.Exists(file)) return null;
            try
            {
                using var stream = File.OpenRead(file);
                return (configurationSecret)new XmlSerializer(typeof(configurationSecret)).Deserialize(stream);
            }
            catch
            {
                return null;
            }
        }
    }
}
