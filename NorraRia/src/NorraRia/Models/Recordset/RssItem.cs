namespace NorraRia.Models.Recordset
{
    /// <summary>
    /// An item read by the tolerant parser (RSS 1.0/2.0, Atom): its image URL in Enclosure.
    /// </summary>
    public class RssItem
    {
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Link { get; set; }
        public DateTime? PubDate { get; set; }
        public string? Guid { get; set; }
        public string? Category { get; set; }
        public string? Author { get; set; }
        public string? Enclosure { get; set; }
    }
}
