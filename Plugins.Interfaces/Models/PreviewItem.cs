namespace TVTools.Plugins.Interfaces.Models
{
    /// <summary>
    /// One item of a feed as the pipeline hands it to the plug-ins: its fields by name
    /// (title, description, link, pubDate ...).
    /// </summary>
    public class PreviewItem
    {
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();

        public string Title
        {
            get { return Fields.TryGetValue("title", out var v) ? v?.ToString() : null; }
            set { Fields["title"] = value; }
        }

        public string Description
        {
            get { return Fields.TryGetValue("description", out var v) ? v?.ToString() : null; }
            set { Fields["description"] = value; }
        }

        public DateTime? PublishDate
        {
            get
            {
                if (Fields.TryGetValue("pubDate", out var v) && v != null)
                {
                    if (v is DateTime d) return d;
                    if (DateTime.TryParse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var p)) return p;
                }
                return null;
            }
        }
    }
}
