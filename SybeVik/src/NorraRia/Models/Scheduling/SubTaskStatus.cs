/*
 * Defines the six status values a subtask can hold.
 */
namespace NorraRia.Models.Scheduling;

/// <summary>
/// Declaration order fixes the underlying integers, with Pending as zero.
/// </summary>
public enum SubTaskStatus { Pending, Running, Success, Failed, Skipped, DependencyFailed }
