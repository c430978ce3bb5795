/*
 * Exposes the observatory's synchronous ResetSequence as the reset_sequence tool. Its result is
 * wrapped in a completed task because there is nothing to await.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Resets the progress of the advanced sequence so it runs from the start.
/// </summary>
internal sealed class ResetSequenceTool : ObservatoryTool
{
    public ResetSequenceTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "reset_sequence";

    public override string Title => "Reset sequence progress";

    public override string Description =>
        "Resets the progress of every item in the advanced sequence (finished exposures count from zero " +
        "again) so that start_sequence runs it from the beginning. Does not touch hardware. Refused while " +
        "the sequence runs.";

    public override ToolAnnotations Annotations => ToolAnnotations.ChangeDestructive;

    /// <summary>
    /// Strict, so progress cannot be reset under a running sequence.
    /// </summary>
    public override SequenceGuard Guard => SequenceGuard.Strict;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    /// <summary>
    /// No arguments are read; FromOperation turns the reset's outcome into the tool result.
    /// </summary>
    protected override Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken) =>
        Task.FromResult(FromOperation(Observatory.ResetSequence()));
}
