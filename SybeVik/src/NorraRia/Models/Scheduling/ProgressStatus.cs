namespace NorraRia.Models.Scheduling;

/// <summary>
/// Lifecycle status of a processing run.
///
/// Values: Running, Completed, Failed, Abandoned.
/// </summary>
public enum ProgressStatus
{
    /// <summary>The runner is currently executing the row.</summary>
    Running,
    /// <summary>The runner finished with a determined outcome (or hit max attempts).</summary>
    Completed,
    /// <summary>The runner reached terminal failure with no further retries scheduled.</summary>
    Failed,
    /// <summary>The orchestrator gave up without the runner explicitly reaching a terminal status.</summary>
    Abandoned,
}
