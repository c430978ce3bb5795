using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Lists the sequence files saved in NINA's sequence folder. The camelCase
/// property names are the JSON keys the agent reads via structuredContent.
/// </summary>
internal sealed class ListSavedSequencesTool : ObservatoryTool
{
    public ListSavedSequencesTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "list_saved_sequences";

    public override string Title => "List saved sequences";

    public override string Description =>
        "Sequence files saved in the profile's sequence folder: name (pass it to load_sequence), file " +
        "name and last modification time.";

    /// <summary>
    /// Query annotation: the tool only reads the folder listing and changes nothing.
    /// </summary>
    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    protected override Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        var sequences = Observatory.ListSavedSequences();
        // The count is sent next to the list, so an empty sequence folder comes back as an
        // explicit zero and the agent does not have to infer it from an empty array.
        return Task.FromResult(ToolCallResult.Json(new { count = sequences.Count, sequences }));
    }
}
