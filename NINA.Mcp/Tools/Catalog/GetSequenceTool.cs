/*
 * Answers the get_sequence query by reading the advanced sequence twice. One tree, read at the
 * fixed depth that SequenceChecks uses, feeds the meridian flip check. The other, read at the
 * caller's depth, is returned as JSON with the running state and any note.
 */
using NINA.Mcp.Observatory;
using NINA.Mcp.Schema;

namespace NINA.Mcp.Tools.Catalog;

// Returns the advanced sequence's container tree with per-node status and details.
internal sealed class GetSequenceTool : ObservatoryTool
{
    public GetSequenceTool(IPinsObservatory observatory) : base(observatory) { }

    public override string Name => "get_sequence";
    public override string Title => "Get advanced sequence";

    public override string Description =>
        "The sequence currently loaded in the advanced sequencer as a tree: each node has path " +
        "(index path such as \"1/0/2\"), name, type, status (Created, Running, Finished, Failed, " +
        "Skipped, Disabled), details (e.g. target coordinates, exposure time, filter, progress) " +
        "and children. Also tells whether it is running. " +
        "Use it to inspect a loaded sequence before start_sequence and to follow progress (which target and exposure block is active). " +
        "notes flags targets that no meridian flip trigger covers.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.Integer("max_depth", "Maximum tree depth to return (1-10, default 4); deeper nodes are omitted.", minimum: 1, maximum: 10, defaultValue: 4);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // An absent max_depth gives 4, the same default the schema declares.
        var depth = arguments.GetInt("max_depth") ?? 4;
        // The flip check reads its own tree at SequenceChecks.Depth, so its note does not depend
        // on how deep the caller asked to see.
        var meridianFlipNote = SequenceChecks.MeridianFlipNote(Observatory.GetSequence(SequenceChecks.Depth));
        var sequence = Observatory.GetSequence(depth);
        // When the check returns no note, notes stays null rather than an empty array.
        var notes = meridianFlipNote is null ? null : new[] { meridianFlipNote };
        return Task.FromResult(ToolCallResult.Json(new { sequence.Initialized, sequence.Running, sequence.Name, sequence.Nodes, notes }));
    }
}
