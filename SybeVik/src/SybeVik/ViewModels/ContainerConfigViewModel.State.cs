using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;
using NorraRia.Models.Shared;
using SybeVik.Services;

namespace SybeVik.ViewModels;

/// <summary>
/// State of the container configuration (an RSS/XML source made into a RecordSet): the source, its
/// temporary RecordSet, the detected fields and mapping, the previews and messages shown, and the
/// services the steps call.
/// </summary>
public partial class ContainerConfigViewModel
{
    private readonly ILogger<ContainerConfigViewModel> _logger;
    private readonly IRecordSetCacheService _cacheService;
    private readonly IRecordSetCacheService _cleanupService;
    private readonly IRecordsetCacheRepository _recordSetAdminService;
    private readonly IContainerConfigService _configService;
    private readonly IContainerConfigSharedService _sharedService;
    private readonly IEncodingAwareDownloadService _encodingAwareDownloadService;
    private readonly IRssOrchestrator _rssOrchestrator;
    private readonly IRssMediaProcessor _mediaProcessor;
    private readonly IRssConfigurationService _rssConfiguration;
    private readonly RssProcessingConfig _processingConfig;
    private readonly string _mediaPath;

    private string _currentSourceData;
    private bool _hasMappingConfigured;
    private bool _isLoadingMapping;
    private bool _isWorkingWithExistingRecordSet;
    private bool _isUpdatingPreview;

    public ContainerConfigViewModel(
        ILogger<ContainerConfigViewModel> logger,
        IRecordSetCacheService cacheService,
        IRecordsetCacheRepository recordSetRepository,
        IContainerConfigService configService,
        IContainerConfigSharedService sharedService,
        IEncodingAwareDownloadService encodingAwareDownloadService,
        IRssOrchestrator rssOrchestrator,
        IRssMediaProcessor mediaProcessor,
        IRssConfigurationService rssConfiguration,
        ITVToolsConfiguration tvToolsConfiguration,
        IConfiguration configuration)
    {
        _logger = logger;
        _cacheService = cacheService;
        _cleanupService = cacheService;
        _recordSetAdminService = recordSetRepository;
        _configService = configService;
        _sharedService = sharedService;
        _encodingAwareDownloadService = encodingAwareDownloadService;
        _rssOrchestrator = rssOrchestrator;
        _mediaProcessor = mediaProcessor;
        _rssConfiguration = rssConfiguration;
        // When the RSS:Processing section is missing, Get returns null and the RssProcessingConfig
        // defaults apply, so MaxItemsPerFeed is 50.
        _processingConfig = configuration.GetSection("RSS:Processing").Get<RssProcessingConfig>() ?? new RssProcessingConfig();
        _mediaPath = tvToolsConfiguration.MediasDir;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The page's dispatcher and re-render, set by the page that shows this view model.</summary>
    public Func<Func<Task>, Task>? InvokeAsync { get; set; }
    public Action? StateHasChanged { get; set; }

    private string _sourcePath = "";
    public string SourcePath { get => _sourcePath; set => Set(ref _sourcePath, value); }
    private string _sourceType = "rss";
    public string SourceType { get => _sourceType; set => Set(ref _sourceType, value); }
    private string _sourceEncoding = "AUTO";
    public string SourceEncoding { get => _sourceEncoding; set => Set(ref _sourceEncoding, value); }
    private int? _editingRecordSetId;
    public int? EditingRecordSetId { get => _editingRecordSetId; set => Set(ref _editingRecordSetId, value); }
    private int? _temporaryRecordSetId;
    public int? TemporaryRecordSetId { get => _temporaryRecordSetId; set => Set(ref _temporaryRecordSetId, value); }
    private string _recordSetTitle = "";
    public string RecordSetTitle { get => _recordSetTitle; set => Set(ref _recordSetTitle, value); }
    private string? _sessionId;
    public string? SessionId { get => _sessionId; set => Set(ref _sessionId, value); }
    private RssMappingModel _mapping = new RssMappingModel();
    public RssMappingModel Mapping { get => _mapping; set => Set(ref _mapping, value); }
    private List<FieldDefinition> _availableFields = new List<FieldDefinition>();
    public List<FieldDefinition> AvailableFields { get => _availableFields; set => Set(ref _availableFields, value); }
    private SourceInfo? _sourceInfo;
    public SourceInfo? SourceInfo { get => _sourceInfo; set => Set(ref _sourceInfo, value); }
    private string _repeatElement = "";
    public string RepeatElement { get => _repeatElement; set => Set(ref _repeatElement, value); }
    private List<PreviewItem> _previewData = new List<PreviewItem>();
    public List<PreviewItem> PreviewData { get => _previewData; set => Set(ref _previewData, value); }

    private string _message = "";
    public string Message { get => _message; set => Set(ref _message, value); }
    private string _messageType = "info";
    public string MessageType { get => _messageType; set => Set(ref _messageType, value); }
    private string _xmlStructureHtml = "";
    public string XmlStructureHtml { get => _xmlStructureHtml; set => Set(ref _xmlStructureHtml, value); }
    private string _previewHtml = "";
    public string PreviewHtml { get => _previewHtml; set => Set(ref _previewHtml, value); }

    private bool _isLoading;
    public bool IsLoading { get => _isLoading; set => Set(ref _isLoading, value); }
    private bool _isStandardRss;
    public bool IsStandardRss { get => _isStandardRss; set => Set(ref _isStandardRss, value); }
    private bool _showXmlTree;
    public bool ShowXmlTree { get => _showXmlTree; set => Set(ref _showXmlTree, value); }
    private bool _showFieldSelection;
    public bool ShowFieldSelection { get => _showFieldSelection; set => Set(ref _showFieldSelection, value); }
    private bool _showMapping;
    public bool ShowMapping { get => _showMapping; set => Set(ref _showMapping, value); }
    private bool _canSaveDirectly;
    public bool CanSaveDirectly { get => _canSaveDirectly; set => Set(ref _canSaveDirectly, value); }
    private bool _canSave;
    public bool CanSave { get => _canSave; set => Set(ref _canSave, value); }
    private bool _canPreview;
    public bool CanPreview { get => _canPreview; set => Set(ref _canPreview, value); }
    private bool _usesCachedPreview;
    public bool UsesCachedPreview { get => _usesCachedPreview; set => Set(ref _usesCachedPreview, value); }

    /// <summary>The page's commands.</summary>
    public Task LoadSource() => LoadSourceAsync();

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Only a changed value raises PropertyChanged. Assigning the same list or mapping instance
    /// after editing it in place raises nothing, which is why the mapping helpers below call
    /// OnPropertyChanged themselves.
    /// </summary>
    private void Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        OnPropertyChanged(propertyName);
    }

    public void Dispose()
    {
        // Drops the subscribers and the page callbacks; the services held in fields are left
        // alone.
        PropertyChanged = null;
        InvokeAsync = null;
        StateHasChanged = null;
    }

    /// <summary>
    /// "N" gives 32 hex digits with no hyphens.
    /// </summary>
    private static string GenerateId() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// The first non-empty value among the given keys of a preview item.
    /// </summary>
    private static string? GetFieldValue(Dictionary<string, string> item, params string[] keys)
    {
        foreach (string key in keys)
        {
            // Null keys and empty values are skipped. With keys ("title", "dc:title") and an empty
            // title, the dc:title value is returned; null when every key misses.
            if (key != null && item.TryGetValue(key, out string? value) && !string.IsNullOrEmpty(value)) return value;
        }
        return null;
    }

    private async Task<string> LoadDataFromSource(string sourcePath)
    {
        DownloadedSource source = await _encodingAwareDownloadService.DownloadAsync(sourcePath);
        // The encoding the download reports replaces the chosen one, "AUTO" included, and is what
        // SaveMappingConfiguration later stores.
        SourceEncoding = source.Encoding;
        return source.Content;
    }

    private Task<bool> CheckIfStandardRss(string xmlData) => _sharedService.CheckIfStandardRssAsync(xmlData);

    private List<FieldDefinition> ExtractFieldsFromSourceXml(string xmlData) => _sharedService.ExtractFieldsFromSourceXml(xmlData);

    private SourceInfo CreateSourceInfoFromXml(string xmlData) => _sharedService.CreateSourceInfoFromXml(xmlData);

    private void AutoSelectAndMapFields()
    {
        // The shared service gets this instance and returns nothing, so any change lands in place
        // where Set cannot see it; hence the two explicit notifications.
        Mapping ??= new RssMappingModel();
        _sharedService.AutoSelectAndMapFields(AvailableFields, Mapping);
        OnPropertyChanged(nameof(Mapping));
        OnPropertyChanged(nameof(AvailableFields));
    }

    /// <summary>
    /// Marks as selected the fields the current mapping uses, leaving the mapping as it is.
    /// </summary>
    private void PrepareFieldsForMapping()
    {
        // Empty mapping entries are dropped so an unmapped property selects nothing; paths match
        // ignoring case.
        var used = new[] { Mapping?.Title, Mapping?.Description, Mapping?.Link, Mapping?.PubDate, Mapping?.Category, Mapping?.Enclosure, Mapping?.Rights }
            .Where(p => !string.IsNullOrEmpty(p)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (FieldDefinition field in AvailableFields ?? new List<FieldDefinition>())
        {
            // Fields already selected stay selected; nothing is cleared here.
            if (used.Contains(field.Path)) field.DefaultSelected = true;
        }
        OnPropertyChanged(nameof(AvailableFields));
    }

    /// <summary>
    /// A mapping other than the plain RSS one (title, description, link, pubDate, category, enclosure).
    /// </summary>
    private bool HasCustomMapping()
    {
        var standard = new RssMappingModel();
        // Compared with a fresh RssMappingModel, so its defaults define the standard. An invalid
        // mapping is never custom, and any non-empty Rights alone makes it custom.
        return Mapping != null && Mapping.IsValid && (Mapping.Title != standard.Title || Mapping.Description != standard.Description
            || Mapping.Link != standard.Link || Mapping.PubDate != standard.PubDate || Mapping.Category != standard.Category
            || Mapping.Enclosure != standard.Enclosure || !string.IsNullOrEmpty(Mapping.Rights));
    }

    private async Task<bool> LoadMappingConfiguration(int recordSetId)
    {
        RssMappingModel? mapping = await _sharedService.LoadMappingConfigurationAsync(recordSetId);
        // A missing configuration leaves the current Mapping untouched.
        if (mapping == null) return false;
        Mapping = mapping;
        return true;
    }

    private Task SaveMappingConfiguration(int recordSetId)
    {
        // SourceType, IsStandardRss and SourceEncoding are stored with the mapping, so they must
        // be settled before this call.
        return _sharedService.SaveMappingConfigurationAsync(recordSetId, Mapping, SourceType, IsStandardRss, SourceEncoding);
    }

    /// <summary>
    /// Fields of an item other than the RSS 2.0 ones.
    /// </summary>
    private Task<bool> CheckIfHasNonStandardFields(string xmlData)
    {
        // Case is ignored, so "PUBDATE" counts as standard too.
        var standard = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "title", "link", "description", "pubDate", "guid", "category", "author", "comments", "enclosure", "source" };
        List<FieldDefinition> fields = ExtractFieldsFromSourceXml(xmlData) ?? new List<FieldDefinition>();
        // Only the first path segment is checked, so "enclosure/url" counts as standard through
        // "enclosure". No fields gives false. The work is synchronous, wrapped in a completed
        // task.
        return Task.FromResult(fields.Any(f => !standard.Contains(f.Path.Split('/')[0])));
    }

    /// <summary>
    /// A Dublin Core mapping (dc:title, dc:description, dc:date) for the fields an item lacks in RSS
    /// form; null when the items have no Dublin Core field to take.
    /// </summary>
    private RssMappingModel? DetectOptimalMapping(string xmlData)
    {
        try
        {
            XNamespace dc = "http://purl.org/dc/elements/1.1/";
            // Only the first element whose local name is "item", in any namespace and at any
            // depth, is inspected; later items cannot change the result.
            XElement? item = XDocument.Parse(xmlData).Descendants().FirstOrDefault(e => e.Name.LocalName == "item");
            if (item == null) return null;
            bool Has(XName name) => item.Element(name) != null;
            // A plain element has the name in any namespace but Dublin Core, and it wins over its
            // dc counterpart.
            bool Plain(string name) => item.Elements().Any(e => e.Name.LocalName == name && e.Name.Namespace != dc);
            var mapping = new RssMappingModel
            {
                Title = Plain("title") ? "title" : Has(dc + "title") ? "dc:title" : "",
                Description = Plain("description") ? "description" : Has(dc + "description") ? "dc:description" : "",
                PubDate = Plain("pubDate") ? "pubDate" : Has(dc + "date") ? "dc:date" : "",
                Category = Plain("category") ? "category" : Has(dc + "subject") ? "dc:subject" : "",
                Rights = Has(dc + "rights") ? "dc:rights" : ""
            };
            // Link and Enclosure keep the RssMappingModel defaults. A mapping made only of plain
            // names gives null, so the caller keeps its own; dc:rights alone is enough to return
            // one.
            bool usesDublinCore = new[] { mapping.Title, mapping.Description, mapping.PubDate, mapping.Category, mapping.Rights }.Any(p => p.StartsWith("dc:"));
            return usesDublinCore && mapping.IsValid ? mapping : null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "DetectOptimalMapping: XML illisible");
            return null;
        }
    }

    /// <summary>
    /// Runs the feed through the pipeline again into its RecordSet with the current mapping, without
    /// its media.
    /// </summary>
    private async Task ApplyMappingFromCache()
    {
        // Without a temporary RecordSet there is nothing to update.
        if (!TemporaryRecordSetId.HasValue) return;
        // Update rewrites the existing temporary RecordSet rather than making a new one, MaxItems
        // caps the items read, and an invalid mapping is not sent at all.
        RssProcessingResult result = await _rssOrchestrator.ProcessRssFeedAsync(new RssProcessingRequest
        {
            Url = SourcePath,
            ExistingRecordSetId = TemporaryRecordSetId.Value,
            Mode = ProcessingMode.Update,
            DownloadMedia = false,
            MaxItems = _processingConfig.MaxItemsPerFeed,
            Mapping = Mapping != null && Mapping.IsValid ? Mapping : null
        });
        // A failed run is only logged; the caller is not told.
        if (!result.Success)
        {
            _logger.LogWarning("ApplyMappingFromCache {RecordSetId}: {Errors}", TemporaryRecordSetId.Value, string.Join(", ", result.Errors));
        }
    }

    /// <summary>
    /// The RecordSet's XML brought up to date with the current mapping before it is kept.
    /// </summary>
    private Task ProcessXmlAsync() => ApplyMappingFromCache();

    /// <summary>
    /// Downloads the media the RecordSet's XML names into its cache folder, writes the XML back
    /// pointing at them and gives how many files came.
    /// </summary>
    private async Task<int> ProcessMediaDownloads(string xmlContent, string cachePath)
    {
        // Nothing is downloaded without a temporary RecordSet.
        if (!TemporaryRecordSetId.HasValue) return 0;
        // Every file under cachePath at any depth is counted before and after, whoever wrote it:
        // 12 files before and 19 after gives 7. Math.Max keeps the result at 0 when files vanished
        // meanwhile.
        int before = Directory.Exists(cachePath) ? Directory.GetFiles(cachePath, "*", SearchOption.AllDirectories).Length : 0;
        string updated = await _mediaProcessor.ProcessMediaAndUpdateXmlAsync(xmlContent, TemporaryRecordSetId.Value, _rssConfiguration.GetMediaProcessingOptions(_processingConfig.MaxItemsPerFeed));
        // A null, empty or unchanged result leaves recordset.xml as it is.
        if (!string.IsNullOrEmpty(updated) && updated != xmlContent)
        {
            await File.WriteAllTextAsync(Path.Combine(cachePath, "recordset.xml"), updated);
        }
        int after = Directory.Exists(cachePath) ? Directory.GetFiles(cachePath, "*", SearchOption.AllDirectories).Length : 0;
        return Math.Max(0, after - before);
    }

    /// <summary>
    /// A plain XML source: its fields and a configuration session for the previews.
    /// </summary>
    private async Task AnalyzeAsXml(string xmlData)
    {
        // The tree is shown before the analysis, so it stays visible when no field is found.
        ShowXmlTree = true;
        XmlStructureHtml = GenerateSourceXmlHtml(xmlData);
        ContainerAnalysisResult analysis = await _configService.AnalyzeSourceAsync(SourcePath, "xml");
        if (!analysis.Success)
        {
            Message = "<i class='bi bi-exclamation-triangle text-warning'></i> Aucun champ détecté dans le XML : " + analysis.Message;
            MessageType = "warning";
            return;
        }
        AvailableFields = analysis.AvailableFields;
        // SessionId must be set before SetEditMode, which takes it.
        SessionId = analysis.SessionId;
        if (EditingRecordSetId.HasValue)
        {
            // Edit mode applies only when an existing RecordSet is being edited.
            _configService.SetEditMode(SessionId, true);
        }
        SourceInfo = analysis.SourceInfo;
        // XML sources always repeat on "item" here, whatever the analysis found.
        RepeatElement = "item";
        ShowFieldSelection = true;
        ShowMapping = true;
        CanPreview = true;
    }
}

/// <summary>
/// A field chosen for the preview.
/// </summary>
public class FieldSelection
{
    public string Path { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public bool Selected { get; set; }
}

/// <summary>
/// Settings of the container configuration's runs (section RSS:Processing).
/// </summary>
public class RssProcessingConfig
{
    /// <summary>
    /// Used when the RSS:Processing section or this key is absent.
    /// </summary>
    public int MaxItemsPerFeed { get; set; } = 50;
}
