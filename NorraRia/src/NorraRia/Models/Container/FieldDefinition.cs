namespace NorraRia.Models.Container
{
    /// <summary>
    /// A field found in a source's first item: its path ("media:content", "enclosure/@url"),
    /// the name shown, its kind (text, url, image, date, datetime, number ...) and a sample value.
    /// </summary>
    public class FieldDefinition
    {
        public string Path { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string DataType { get; set; } = "text";
        public string? SampleValue { get; set; }
        public bool DefaultSelected { get; set; }
    }

    /// <summary>
    /// What a source holds: its title, how many items and how many with an image.
    /// </summary>
    public class SourceInfo
    {
        public string? Title { get; set; }
        public int ItemCount { get; set; }
        public bool HasImages { get; set; }
        public int ImageCount { get; set; }
        public bool UsedTolerantParser { get; set; }
    }
}
