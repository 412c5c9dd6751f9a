using System.Collections.Concurrent;
using System.Text;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Container;
using NorraRia.Models.Shared;
using SybeVik.ViewModels;

namespace SybeVik.Services
{
    /// <summary>
    /// Configuration sessions of a container's source: a source analysed once (its fields, what it
    /// holds), then previews of its first items with the fields the user selects.
    /// </summary>
    public interface IContainerConfigService
    {
        Task<ContainerAnalysisResult> AnalyzeSourceAsync(string sourcePath, string sourceType);
        Task<ContainerPreviewResult> GeneratePreviewAsync(string sessionId, List<FieldSelection> fields, int maxItems);
        Task<ContainerPreviewDataResult> GeneratePreviewDataAsync(string sessionId, List<FieldSelection> fields, int maxItems);
        void SetEditMode(string sessionId, bool editMode);
    }

    public class ContainerAnalysisResult
    {
        public bool Success { get; set; }
        public string SessionId { get; set; } = "";
        public List<FieldDefinition> AvailableFields { get; set; } = new List<FieldDefinition>();
        public SourceInfo? SourceInfo { get; set; }
        public string Message { get; set; } = "";
    }

    public class ContainerPreviewResult
    {
        public bool Success { get; set; }
        public string PreviewHtml { get; set; } = "";
        public string Message { get; set; } = "";
    }

    public class ContainerPreviewDataResult
    {
        public bool Success { get; set; }
        public List<PreviewItem> Items { get; set; } = new List<PreviewItem>();
        public int TotalItems { get; set; }
        public string ErrorMessage { get; set; } = "";
    }

    public class ContainerConfigService : IContainerConfigService
    {
        private class Session
        {
            public string SourceXml = "";
            public bool EditMode;
        }

        // sessions live as long as the application (the service itself is scoped)
        private static readonly ConcurrentDictionary<string, Session> Sessions = new ConcurrentDictionary<string, Session>();
        private readonly IEncodingAwareDownloadService _downloadService;
        private readonly IContainerConfigSharedService _sharedService;
        private readonly ILogger<ContainerConfigService> _logger;

        public ContainerConfigService(IEncodingAwareDownloadService downloadService, IContainerConfigSharedService sharedService, ILogger<ContainerConfigService> logger)
        {
            _downloadService = downloadService;
            _sharedService = sharedService;
            _logger = logger;
        }

        public async Task<ContainerAnalysisResult> AnalyzeSourceAsync(string sourcePath, string sourceType)
        {
            try
            {
                DownloadedSource source = await _downloadService.DownloadAsync(sourcePath);
                List<FieldDefinition> fields = _sharedService.ExtractFieldsFromSourceXml(source.Content);
                // Format "N" gives 32 hex digits without hyphens.
                string sessionId = Guid.NewGuid().ToString("N");
                // Only the source content is kept; EditMode starts as false.
                Sessions[sessionId] = new Session { SourceXml = source.Content };
                return new ContainerAnalysisResult
                {
                    Success = fields.Count > 0,
                    SessionId = sessionId,
                    AvailableFields = fields,
                    SourceInfo = _sharedService.CreateSourceInfoFromXml(source.Content),
                    Message = fields.Count > 0 ? "" : "Aucun champ détecté"
                };
            }
            catch (Exception ex)
            {
                // sourceType is used only in this log message.
                _logger.LogError(ex, "AnalyzeSourceAsync {Source} ({Type})", sourcePath, sourceType);
                return new ContainerAnalysisResult { Success = false, Message = ex.Message };
            }
        }

        public async Task<ContainerPreviewResult> GeneratePreviewAsync(string sessionId, List<FieldSelection> fields, int maxItems)
        {
            ContainerPreviewDataResult data = await GeneratePreviewDataAsync(sessionId, fields, maxItems);
            if (!data.Success)
            {
                return new ContainerPreviewResult { Success = false, Message = data.ErrorMessage };
            }
            // Columns are the selected fields, in list order.
            List<FieldSelection> shown = fields.Where(f => f.Selected).ToList();
            StringBuilder html = new StringBuilder("<table class='table table-hover'><thead><tr>");
            foreach (FieldSelection field in shown)
            {
                // Headers and cells are HTML-encoded, so text from the source cannot add markup to
                // the table.
                html.Append("<th>").Append(System.Web.HttpUtility.HtmlEncode(field.DisplayName)).Append("</th>");
            }
            html.Append("</tr></thead><tbody>");
            foreach (PreviewItem item in data.Items)
            {
                html.Append("<tr>");
                foreach (FieldSelection field in shown)
                {
                    // Cells are looked up by DisplayName, so a missing key gives an empty cell.
                    html.Append("<td>").Append(System.Web.HttpUtility.HtmlEncode(item.Fields.TryGetValue(field.DisplayName, out object? v) ? v?.ToString() : "")).Append("</td>");
                }
                html.Append("</tr>");
            }
            html.Append("</tbody></table>");
            return new ContainerPreviewResult { Success = true, PreviewHtml = html.ToString() };
        }

        public Task<ContainerPreviewDataResult> GeneratePreviewDataAsync(string sessionId, List<FieldSelection> fields, int maxItems)
        {
            // Fails for an empty or unknown id, and for a session created by SetEditMode alone,
            // which has no source.
            if (string.IsNullOrEmpty(sessionId) || !Sessions.TryGetValue(sessionId, out Session? session) || string.IsNullOrEmpty(session.SourceXml))
            {
                return Task.FromResult(new ContainerPreviewDataResult { Success = false, ErrorMessage = "Session inconnue ou sans source" });
            }
            // Malformed XML throws XmlException here, and it reaches the caller.
            XDocument doc = XDocument.Parse(session.SourceXml);
            // TotalItems counts every item, even though only maxItems are built; maxItems of 0 or
            // below gives no items.
            List<XElement> all = RepeatedElements(doc).ToList();
            List<PreviewItem> items = new List<PreviewItem>();
            foreach (XElement element in all.Take(maxItems))
            {
                PreviewItem item = new PreviewItem();
                foreach (FieldSelection field in fields.Where(f => f.Selected))
                {
                    // A later field with the same DisplayName overwrites an earlier one.
                    item.Fields[field.DisplayName] = ValueAt(element, field.Path);
                }
                items.Add(item);
            }
            return Task.FromResult(new ContainerPreviewDataResult { Success = true, Items = items, TotalItems = all.Count });
        }

        public void SetEditMode(string sessionId, bool editMode)
        {
            // An unknown id gets an empty session, so previews for it still fail because it has no
            // source.
            Sessions.GetOrAdd(sessionId, _ => new Session()).EditMode = editMode;
        }

        /// <summary>
        /// The items of a source: RSS item, Atom entry, TVToolsDatas Item, else the root's children.
        /// </summary>
        private static IEnumerable<XElement> RepeatedElements(XDocument doc)
        {
            // Matches at any depth and by local name, so namespaces are ignored; the names are
            // case-sensitive, which is why both "item" and "Item" are listed.
            List<XElement> items = doc.Descendants().Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "entry" || e.Name.LocalName == "Item").ToList();
            // Without any of those, the root's direct children are used.
            return items.Count > 0 ? items : doc.Root?.Elements() ?? Enumerable.Empty<XElement>();
        }

        /// <summary>
        /// A field's value by its path: element names (local name, or prefix:name) separated by '/',
        /// an attribute as the last step ("enclosure/@url").
        /// </summary>
        private static string ValueAt(XElement element, string path)
        {
            XElement? current = element;
            // An empty or null path returns the element's own text.
            foreach (string step in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                // A missing element along the path gives "".
                if (current == null) return "";
                if (step.StartsWith("@"))
                {
                    // An attribute step ends the walk, so any later steps are ignored; the match
                    // is on local name only.
                    return current.Attributes().FirstOrDefault(a => a.Name.LocalName == step.Substring(1))?.Value ?? "";
                }
                // The prefix is dropped, so "media:content" matches any child named content, in
                // any namespace.
                string local = step.Contains(':') ? step.Substring(step.IndexOf(':') + 1) : step;
                // Only the first matching child is followed.
                current = current.Elements().FirstOrDefault(e => e.Name.LocalName == local);
            }
            // Value joins the text of all descendants.
            return current?.Value ?? "";
        }
    }
}
