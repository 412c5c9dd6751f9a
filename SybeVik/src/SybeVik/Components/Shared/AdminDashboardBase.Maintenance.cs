using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Archive;
using NorraRia.Models.Scheduling;
using CleanupSettings = NorraRia.Models.Archive.MediaCleanupConfig;

namespace SybeVik.Components.Shared
{
    /// <summary>
    /// Media cleanup (archiving of media no playlist uses: the archiving service's own settings and
    /// reports) and daily maintenance settings, with the last report/result of each.
    /// </summary>
    public abstract partial class AdminDashboardBase
    {
        [Inject] protected IArchivedFilesService ArchivedFilesService { get; set; } = default!;
        [Inject] protected IBraraLinConfiguration BraraLinConfiguration { get; set; } = default!;

        protected MediaCleanupConfig mediaCleanupForm = new();
        protected bool mediaCleanupSaving;
        protected string mediaCleanupMessage = "";
        protected bool mediaCleanupSuccess;
        protected bool showFolderModal;
        protected TargetFolder editingFolder;
        protected TargetFolder folderForm = new();
        protected string folderFormError = "";
        protected bool showFolderSelector;
        protected CleanupReport lastCleanupReport;
        protected bool cleanupReportLoading;

        protected DailyMaintenanceConfig dailyMaintenanceConfig = new();
        protected bool dailyMaintenanceLoading;
        protected bool dailyMaintenanceSaving;
        protected DailyMaintenanceResult dailyMaintenanceLastResult;
        protected DailyMaintenanceProgressEntry dailyMaintenanceCurrentProgress;
        protected bool dailyMaintenanceRunning;
        protected string dailyMaintenanceRunningTask = "";

        protected async Task SwitchToMediaCleanupTab()
        {
            activeTab = "media-cleanup";
            // what the service reads (<MediasDir>/misc/config/media_cleanup_config.json): this cloud's part, its defaults
            var config = await ArchivedFilesService.LoadConfigAsync() ?? new CleanupSettings();
            var cloudName = ArchivedFilesService.GetNomCloud();
            var cloud = config.Clouds?.FirstOrDefault(c => string.Equals(c.CloudName, cloudName, StringComparison.OrdinalIgnoreCase));
            mediaCleanupForm = new MediaCleanupConfig
            {
                Enabled = config.Enabled && cloud?.Enabled == true,
                DryRunMode = config.GlobalSettings?.DryRunMode ?? true,
                MonthsThreshold = config.GlobalSettings?.MonthsThreshold ?? 6,
                MaxArchivesPerRun = config.GlobalSettings?.MaxArchivesPerRun ?? 100,
                TargetFolders = cloud?.TargetFolders?.Select(f => new TargetFolder { FolderId = f.FolderId, FolderPath = f.FolderPath ?? "", Description = f.Description ?? "" }).ToList() ?? new()
            };
            await RefreshCleanupReport();
        }

        protected async Task SaveMediaCleanupConfig()
        {
            mediaCleanupSaving = true;
            if (mediaCleanupForm.MonthsThreshold < 1 || mediaCleanupForm.MaxArchivesPerRun < 1)
            {
                mediaCleanupSuccess = false;
                mediaCleanupMessage = LocalizationService.GetString("MediaCleanup.InvalidValues", "Valeurs invalides");
            }
            else
            {
                // this cloud's part of the service's settings, the other clouds' kept
                var config = await ArchivedFilesService.LoadConfigAsync() ?? new CleanupSettings();
                var cloudName = ArchivedFilesService.GetNomCloud();
                config.Clouds ??= new List<MediaCleanupCloudConfig>();
                config.Clouds.RemoveAll(c => string.Equals(c.CloudName, cloudName, StringComparison.OrdinalIgnoreCase));
                config.Clouds.Add(new MediaCleanupCloudConfig { CloudName = cloudName, Enabled = mediaCleanupForm.Enabled, TargetFolders = mediaCleanupForm.TargetFolders.Select(f => new MediaCleanupTargetFolder { FolderId = f.FolderId, FolderPath = f.FolderPath, Description = f.Description }).ToList() });
                config.Enabled = config.Clouds.Any(c => c.Enabled);
                config.GlobalSettings = new MediaCleanupGlobalSettings { DryRunMode = mediaCleanupForm.DryRunMode, MonthsThreshold = mediaCleanupForm.MonthsThreshold, MaxArchivesPerRun = mediaCleanupForm.MaxArchivesPerRun };
                var path = Path.Combine(BraraLinConfiguration.MediasDir, "misc", "config", "media_cleanup_config.json");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.WriteAllTextAsync(path, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
                mediaCleanupSuccess = true;
                mediaCleanupMessage = LocalizationService.GetString("MediaCleanup.Saved", "Configuration enregistree");
            }
            mediaCleanupSaving = false;
        }

        protected void ShowAddFolderModal()
        {
            editingFolder = null;
            folderForm = new TargetFolder();
            folderFormError = "";
            showFolderModal = true;
        }

        protected void ShowEditFolderModal(TargetFolder folder)
        {
            editingFolder = folder;
            folderForm = new TargetFolder { FolderId = folder.FolderId, FolderPath = folder.FolderPath, Description = folder.Description };
            folderFormError = "";
            showFolderModal = true;
        }

        protected void CloseFolderModal()
        {
            showFolderModal = false;
        }

        protected async Task SaveFolder()
        {
            if (editingFolder == null && mediaCleanupForm.TargetFolders.Any(f => f.FolderId == folderForm.FolderId))
            {
                folderFormError = LocalizationService.GetString("MediaCleanup.FolderExists", "Ce dossier est deja cible");
                return;
            }
            if (editingFolder != null)
            {
                mediaCleanupForm.TargetFolders.Remove(editingFolder);
            }
            mediaCleanupForm.TargetFolders.Add(folderForm);
            showFolderModal = false;
            await SaveMediaCleanupConfig();
        }

        protected async Task RemoveTargetFolder(TargetFolder folder)
        {
            mediaCleanupForm.TargetFolders.Remove(folder);
            await SaveMediaCleanupConfig();
        }

        protected void OpenFolderSelector()
        {
            showFolderSelector = true;
        }

        protected void CloseFolderSelector()
        {
            showFolderSelector = false;
        }

        protected void OnFolderSelectedFromModal(TargetFolder folder)
        {
            folderForm.FolderId = folder.FolderId;
            folderForm.FolderPath = folder.FolderPath;
            showFolderSelector = false;
        }

        /// <summary>
        /// The newest report of the archiving service (MediasDir/misc/logs/media_cleanup/cleanup_report_*.log,
        /// its "# name: value" lines).
        /// </summary>
        protected async Task RefreshCleanupReport()
        {
            cleanupReportLoading = true;
            lastCleanupReport = null;
            var directory = Path.Combine(BraraLinConfiguration.MediasDir, "misc", "logs", "media_cleanup");
            var file = Directory.Exists(directory)
                ? new DirectoryInfo(directory).GetFiles("cleanup_report_*.log").OrderByDescending(f => f.LastWriteTime).FirstOrDefault()
                : null;
            if (file != null)
            {
                try
                {
                    var values = (await File.ReadAllLinesAsync(file.FullName)).Where(l => l.StartsWith("# ") && l.Contains(": "))
                        .ToDictionary(l => l.Substring(2, l.IndexOf(": ") - 2), l => l.Substring(l.IndexOf(": ") + 2));
                    lastCleanupReport = new CleanupReport
                    {
                        ParsedSuccessfully = true,
                        ExecutionDate = DateTime.ParseExact(values["Date"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        WasDryRun = values["Mode"].StartsWith("DRY RUN"),
                        DurationSeconds = int.Parse(values["Duration"].TrimEnd('s')),
                        TotalScanned = int.Parse(values["Total scanned"]),
                        ProtectedByFlag = int.Parse(values["Protected by flag"]),
                        ReferencedInPlaylists = int.Parse(values["Referenced in playlists"]),
                        RecentFiles = int.Parse(values["Recent files"]),
                        CandidatesFound = int.Parse(values["Candidates"]),
                        FilesArchived = int.Parse(values["Files archived"]),
                        TotalSizeMB = long.Parse(values["Total size (MB)"])
                    };
                }
                catch (Exception ex) when (ex is FormatException || ex is KeyNotFoundException)
                {
                    lastCleanupReport = new CleanupReport { ErrorMessage = ex.Message };
                }
                lastCleanupReport.ReportFilePath = file.FullName;
            }
            cleanupReportLoading = false;
        }

        protected async Task SwitchToDailyMaintenanceTab()
        {
            activeTab = "daily-maintenance";
            dailyMaintenanceLoading = true;
            dailyMaintenanceConfig = await ConfigStore.LoadAsync<DailyMaintenanceConfig>("daily-maintenance");
            await RefreshDailyMaintenanceProgress();
            dailyMaintenanceLoading = false;
        }

        protected async Task SaveDailyMaintenanceConfig()
        {
            dailyMaintenanceSaving = true;
            if (TimeSpan.TryParse(dailyMaintenanceConfig.StartTime, out _))
            {
                await ConfigStore.SaveAsync("daily-maintenance", dailyMaintenanceConfig);
            }
            dailyMaintenanceSaving = false;
        }

        protected async Task RefreshDailyMaintenanceProgress()
        {
            var last = await ConfigStore.LoadAsync<DailyMaintenanceResult>("daily-maintenance-last");
            dailyMaintenanceLastResult = last.StartTime == default ? null : last;
        }

        protected async Task MoveSubTaskUp(DailyMaintenanceSubTask subTask)
        {
            await SwapSubTask(subTask, -1);
        }

        protected async Task MoveSubTaskDown(DailyMaintenanceSubTask subTask)
        {
            await SwapSubTask(subTask, 1);
        }

        private async Task SwapSubTask(DailyMaintenanceSubTask subTask, int delta)
        {
            var other = dailyMaintenanceConfig.SubTasks.FirstOrDefault(s => s.Order == subTask.Order + delta);
            if (other != null)
            {
                other.Order = subTask.Order;
                subTask.Order += delta;
                await SaveDailyMaintenanceConfig();
            }
        }

        /// <summary>
        /// No runner of the maintenance sub-tasks is built with the admin: a manual run is
        /// recorded as skipped.
        /// </summary>
        protected async Task RunSubTaskManually(string name)
        {
            dailyMaintenanceRunning = true;
            dailyMaintenanceRunningTask = name;
            Logger.LogWarning($"[DailyMaintenance] Aucun exécuteur pour la sous-tâche {name}");
            var subTask = dailyMaintenanceConfig.SubTasks.FirstOrDefault(s => s.Name == name);
            var result = new DailyMaintenanceResult { StartTime = DateTime.Now, TotalSubTasks = 1 };
            result.SubTaskResults.Add(new DailyMaintenanceSubTaskResult { Order = subTask?.Order ?? 1, Name = name, Status = SubTaskStatus.Skipped });
            await ConfigStore.SaveAsync("daily-maintenance-last", result);
            dailyMaintenanceLastResult = result;
            dailyMaintenanceRunning = false;
            dailyMaintenanceRunningTask = "";
        }
    }

    public class MediaCleanupConfig
    {
        public bool Enabled { get; set; }
        public bool DryRunMode { get; set; } = true;
        public int MonthsThreshold { get; set; } = 12;
        public int MaxArchivesPerRun { get; set; } = 500;
        public List<TargetFolder> TargetFolders { get; set; } = new();
    }

    public class TargetFolder
    {
        public int FolderId { get; set; }
        public string FolderPath { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public class CleanupReport
    {
        public bool ParsedSuccessfully { get; set; }
        public string ErrorMessage { get; set; }
        public string ReportFilePath { get; set; }
        public DateTime ExecutionDate { get; set; }
        public bool WasDryRun { get; set; }
        public double DurationSeconds { get; set; }
        public int TotalScanned { get; set; }
        public int ProtectedByFlag { get; set; }
        public int ReferencedInPlaylists { get; set; }
        public int RecentFiles { get; set; }
        public int CandidatesFound { get; set; }
        public int FilesArchived { get; set; }
        public double TotalSizeMB { get; set; }
    }

    public class DailyMaintenanceConfig
    {
        public bool Enabled { get; set; }
        public string StartTime { get; set; } = "02:00";
        public List<DailyMaintenanceSubTask> SubTasks { get; set; } = new();
    }

    public class DailyMaintenanceSubTask
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public bool Enabled { get; set; } = true;
        public string DependsOn { get; set; }
    }

    public class DailyMaintenanceResult
    {
        public DateTime StartTime { get; set; }
        public bool Success { get; set; }
        public int CompletedSubTasks { get; set; }
        public int TotalSubTasks { get; set; }
        public bool WasResumed { get; set; }
        public List<DailyMaintenanceSubTaskResult> SubTaskResults { get; set; } = new();
    }

    public class DailyMaintenanceSubTaskResult
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public SubTaskStatus Status { get; set; }
        public int ItemsProcessed { get; set; }
        public long ExecutionTimeMs { get; set; }
    }
}
