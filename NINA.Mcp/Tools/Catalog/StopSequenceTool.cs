/*
 * Exposes the observatory's StopSequence as the stop_sequence tool. It takes no arguments and
 * wraps the synchronous result in a completed task.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Stops the running advanced sequence.
/// </summary>
internal sealed class StopSequenceTool : ObservatoryTool
{
    public StopSequenceTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "stop_sequence";

    public override string Title => "Stop sequence";

    public override string Description =>
        "Stops the running advanced sequence (the current instruction is interrupted, e.g. the exposure is " +
        "aborted). Does not park the mount, stop guiding or warm the camera. Progress is kept: " +
        "start_sequence continues with unfinished items, reset_sequence starts over. Safe to call when " +
        "nothing runs. Never refused by the sequence guard.";

    /// <summary>
    /// The Stop annotation separates this from change tools: it interrupts the current instruction
    /// but keeps progress.
    /// </summary>
    public override ToolAnnotations Annotations => ToolAnnotations.Stop;

    /// <summary>
    /// None, so the sequence guard never refuses a stop, even while the sequence runs.
    /// </summary>
    public override SequenceGuard Guard => SequenceGuard.None;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    protected override Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken) =>
        Task.FromResult(FromOperation(Observatory.StopSequence()));
}
