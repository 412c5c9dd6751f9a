namespace NorraRia.Models.Recordset.Metadata
{
    /// <summary>
    /// A RecordSet's metadata.json (V2): the RecordSet, its source, the mapping of its fields.
    /// </summary>
    public class RecordSetMetadataV2
    {
        public RecordSetInfo RecordSet { get; set; } = new RecordSetInfo();
        public MetadataSourceInfo Source { get; set; } = new MetadataSourceInfo();
        public Dictionary<string, string> FieldMapping { get; set; } = new Dictionary<string, string>();
        public List<SourceField> SourceFields { get; set; } = new List<SourceField>();
        public List<MediaDownloadInfo> MediaDownloads { get; set; } = new List<MediaDownloadInfo>();
        public string Format { get; set; } = "TVToolsDatas";
    }

    public class RecordSetInfo
    {
        public int Id { get; set; }
        public string Version { get; set; } = "1.0";
        public int ItemCount { get; set; }
        public TimestampInfo Timestamps { get; set; } = new TimestampInfo();
    }

    public class TimestampInfo
    {
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime Generated { get; set; }
    }

    public class MetadataSourceInfo
    {
        public string? Url { get; set; }
        public string? Type { get; set; }
        public string? Encoding { get; set; }
        public bool IsStandardRss { get; set; }
        public string? CreatedFrom { get; set; }
    }

    public class SourceField
    {
        public string Path { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string DataType { get; set; } = "text";
    }

    /// <summary>
    /// A media file downloaded for the RecordSet (listed in the metadata, no member read yet).
    /// </summary>
    public class MediaDownloadInfo
    {
    }

    /// <summary>
    /// A container's configuration: its source, the fields chosen and their mapping.
    /// </summary>
    public class ContainerConfiguration
    {
        public string? SourceUrl { get; set; }
        public string? SourceType { get; set; }
        public Dictionary<string, string>? FieldMappings { get; set; }
        public List<ContainerField>? SelectedFields { get; set; }
    }

    public class ContainerField
    {
        public string Path { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool Selected { get; set; }
    }
}
