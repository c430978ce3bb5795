namespace NINA.Mcp.Jobs;

/// <summary>
/// Lifecycle of a long-running operation. <see cref="Abandoned"/> is set when a cancel-blind NINA
/// operation outlives its grace period: the resource has already been released for new work, but
/// the underlying NINA task may still be running on the device.
/// </summary>
public enum JobState
{
    /// <summary>
    /// Running is the initial state; the other four are final, and a job leaves Running exactly
    /// once.
    /// </summary>
    Running,
    Succeeded,
    Failed,
    Cancelled,
    Abandoned,
}
