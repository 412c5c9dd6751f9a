using System.Text.Json;
using NorraRia.Models.Scheduling;

namespace SybeVik.Components.Shared
{
    /// <summary>
    /// Media cleanup (archiving of media no playlist uses) and daily maintenance settings, with
    /// the last report/result of each.
    /// </summary>
    public abstract partial class AdminDashboardBase
    {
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
            mediaCleanupForm = await ConfigStore.LoadAsync<MediaCleanupConfig>("media-cleanup");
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
                await ConfigStore.SaveAsync("media-cleanup", mediaCleanupForm);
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
        /// The newest report of the cleanup (MediasDir/misc/reports/media_cleanup_*.json).
        /// </summary>
        protected async Task RefreshCleanupReport()
        {
            cleanupReportLoading = true;
            lastCleanupReport = null;
            var directory = Path.Combine(TVToolsConfiguration.MediasDir, "misc", "reports");
            var file = Directory.Exists(directory)
                ? new DirectoryInfo(directory).GetFiles("media_cleanup_*.json").OrderByDescending(f => f.LastWriteTime).FirstOrDefault()
                : null;
            if (file != null)
            {
                try
                {
                    lastCleanupReport = JsonSerializer.Deserialize<CleanupReport>(await File.ReadAllTextAsync(file.FullName)) ?? new CleanupReport();
                    lastCleanupReport.ParsedSuccessfully = true;
                }
                catch (JsonException ex)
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
