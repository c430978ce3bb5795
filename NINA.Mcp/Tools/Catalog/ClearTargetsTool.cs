/*
 * Exposes clearing the sequence's target area as the clear_targets tool. It reads no arguments and
 * passes the observatory's result straight through FromOperation, so success and error text both
 * come from ClearTargetsAsync.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Clears the targets of the advanced sequence's target area
/// (start and end areas are kept).
/// </summary>
internal sealed class ClearTargetsTool : ObservatoryTool
{
    public ClearTargetsTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "clear_targets";

    public override string Title => "Clear sequence targets";

    public override string Description =>
        "Removes all targets from the advanced sequence's target area; the start and end areas (cooling, " +
        "unpark, park, warm-up instructions) stay. Unsaved targets are lost. Refused while the sequence " +
        "runs. Use it before building a fresh plan with add_target.";

    /// <summary>
    /// ChangeDestructive, because unsaved targets cannot be recovered after clearing.
    /// </summary>
    public override ToolAnnotations Annotations => ToolAnnotations.ChangeDestructive;

    /// <summary>
    /// Strict, like load_sequence, reset_sequence and start_sequence; save_sequence and
    /// stop_sequence use None.
    /// </summary>
    public override SequenceGuard Guard => SequenceGuard.Strict;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    protected override async Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken) =>
        FromOperation(await Observatory.ClearTargetsAsync(cancellationToken).ConfigureAwait(false));
}
