namespace NorraRia.Models.Container
{
    /// <summary>
    /// Which element of a feed's item fills each field of the RecordSet.
    /// </summary>
    public class RssMappingModel
    {
        public string FeedType { get; set; } = "rss";
        public string Title { get; set; } = "title";
        public string Description { get; set; } = "description";
        public string Link { get; set; } = "link";
        public string PubDate { get; set; } = "pubDate";
        public string Category { get; set; } = "category";
        public string Enclosure { get; set; } = "enclosure";
        public string Rights { get; set; } = "";

        public bool IsValid => !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Description);
    }
}
