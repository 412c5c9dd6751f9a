namespace NorraRia.Models.Scheduling;

/// <summary>
/// Progress of a daily maintenance sub-task (checkpoint of IDailyMaintenanceProgressRepository).
/// </summary>
public class DailyMaintenanceProgressEntry
{
    public int Id { get; set; }
    public int ExecutionId { get; set; }
    public string SubTaskName { get; set; } = "";
    public string? CurrentItem { get; set; }
    public int ItemsProcessed { get; set; }
    public int? TotalItems { get; set; }
    public ProgressStatus Status { get; set; }
}
