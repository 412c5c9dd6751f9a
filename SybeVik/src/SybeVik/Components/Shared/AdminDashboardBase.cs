using Microsoft.AspNetCore.Components;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.RSS;
using SybeVik.Services;

namespace SybeVik.Components.Shared
{
    /// <summary>
    /// Base of the advanced configuration page (master admin only): its tabs and the RSS
    /// pipeline's test and trace tab. The other tabs are in AdminDashboardBase.*.cs.
    /// </summary>
    public abstract partial class AdminDashboardBase : SecuredPageBase
    {
        [Inject] protected IRssOrchestrator RssOrchestrator { get; set; } = default!;
        [Inject] protected ITVToolsConfiguration TVToolsConfiguration { get; set; } = default!;
        [Inject] protected AdminConfigStore ConfigStore { get; set; } = default!;
        [Inject] protected IConfiguration Configuration { get; set; } = default!;
        [Inject] protected IRecordSetCacheService RecordSetCacheService { get; set; } = default!;

        protected override string PageName => "AdminDashboard";

        /// <summary>
        /// The page opens on the RSS test and trace tab.
        /// </summary>
        protected string activeTab = "rss-trace";

        // RSS tests and trace
        protected bool isRunning;
        protected Dictionary<string, RssTestResult> testResults = new();
        protected string manualTestUrl = "";
        protected string manualTestMode = "New";
        protected bool enableTrace = true;
        protected string manualTestResult = "";
        protected string traceContent = "";

        /// <summary>
        /// Validates each feed of AdvancedConfig:RssTestUrls through the pipeline.
        /// </summary>
        protected async Task RunAllTests()
        {
            isRunning = true;
            try
            {
                // A missing section makes Get return null, which is treated as an empty list of
                // URLs.
                foreach (var url in Configuration.GetSection("AdvancedConfig:RssTestUrls").Get<string[]>() ?? Array.Empty<string>())
                {
                    var validation = await RssOrchestrator.ValidateFeedAsync(url);
                    // Results are keyed by URL, so a rerun overwrites the previous result and a
                    // URL listed twice keeps its last one.
                    testResults[url] = new RssTestResult
                    {
                        Success = validation.IsValid,
                        Message = validation.IsValid ? "OK" : string.Join("; ", validation.Errors.Select(e => e.Key + ": " + e.Value))
                    };
                }
            }
            finally
            {
                // Resets the flag even when a validation throws, so the buttons are enabled again.
                isRunning = false;
            }
        }

        protected void ClearResults()
        {
            testResults.Clear();
            manualTestResult = "";
        }

        protected async Task RunManualTest()
        {
            // A blank URL does nothing.
            if (string.IsNullOrWhiteSpace(manualTestUrl))
            {
                return;
            }
            isRunning = true;
            try
            {
                // An unknown manualTestMode falls back to ProcessingMode.New.
                var request = new RssProcessingRequest
                {
                    Url = manualTestUrl,
                    // a temporary RecordSet (as the container configuration's) where the pipeline keeps the feed and its trace
                    ExistingRecordSetId = await RecordSetCacheService.CreateTemporaryRecordSetAsync(manualTestUrl, "rss", null),
                    Mode = Enum.TryParse<ProcessingMode>(manualTestMode, out var mode) ? mode : ProcessingMode.New,
                    DownloadMedia = false
                };
                if (enableTrace)
                {
                    // The flag is added only when trace is enabled.
                    request.AdditionalData["doc-trace"] = "true";
                }
                var result = await RssOrchestrator.ProcessRssFeedAsync(request);
                // The "Manuel: " prefix keeps a manual run from overwriting a configured test of
                // the same URL.
                testResults["Manuel: " + manualTestUrl] = new RssTestResult { Success = result.Success, RecordSetId = result.RecordSetId, Message = result.Message };
                // Trim removes the leading and trailing newlines left when there are no errors or
                // warnings.
                manualTestResult = $"{result.Message}\n{string.Join("\n", result.Errors)}\n{string.Join("\n", result.Warnings)}".Trim();
            }
            finally
            {
                isRunning = false;
            }
        }

        /// <summary>
        /// Shows the execution trace saved with a RecordSet's cache.
        /// </summary>
        protected async Task ViewTrace(int recordSetId)
        {
            // For RecordSet 42 this is MediasDir/misc/cache/rss/42/execution_trace.json.
            var path = Path.Combine(TVToolsConfiguration.MediasDir, "misc", "cache", "rss", recordSetId.ToString(), "execution_trace.json");
            // A missing file shows a message with the path instead of throwing.
            traceContent = File.Exists(path) ? await File.ReadAllTextAsync(path) : $"Aucun trace: {path}";
        }

        protected void CloseTrace()
        {
            traceContent = "";
        }
    }

    public class RssTestResult
    {
        public bool Success { get; set; }
        public int RecordSetId { get; set; }
        public string Message { get; set; }
    }
}
