/*
 * Resolves a requested sequence name against the saved list and loads the match into the advanced
 * sequencer, replacing what is loaded. Lookup tries an exact ordinal match first, then a
 * case-insensitive one. When nothing matches, it returns an error listing every saved name. Only
 * the matched entry's stored Name reaches LoadSequenceAsync.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Loads a saved sequence into the advanced sequencer, replacing the
/// currently loaded one.
/// </summary>
internal sealed class LoadSequenceTool : ObservatoryTool
{
    public LoadSequenceTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "load_sequence";

    public override string Title => "Load sequence";

    public override string Description =>
        "Loads a saved sequence (name from list_saved_sequences) into the advanced sequencer, REPLACING " +
        "the currently loaded sequence; unsaved edits (e.g. targets added with add_target) are lost, so " +
        "save_sequence first if needed. Refused while a sequence runs. Does not start it: inspect with " +
        "get_sequence, then start_sequence.";

    public override ToolAnnotations Annotations => ToolAnnotations.ChangeDestructive;

    /// <summary>
    /// Strict, so loading cannot replace a sequence while it runs.
    /// </summary>
    public override SequenceGuard Guard => SequenceGuard.Strict;

    protected override void DefineArguments(ToolSchema arguments) => arguments.String(
        "name",
        "Name of the saved sequence as listed by list_saved_sequences.",
        required: true);

    protected override async Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        // Trimmed so that surrounding spaces cannot defeat the name match.
        string requested = arguments.GetString("name", required: true)!.Trim();
        var sequences = Observatory.ListSavedSequences();
        // For example, "Galaxy Night" requested with saved names "galaxy night" and "Galaxy Night"
        // picks the exact one. With only "galaxy night" saved, that entry is used.
        var match =
            sequences.FirstOrDefault(sequence => string.Equals(sequence.Name, requested, StringComparison.Ordinal))
            ?? sequences.FirstOrDefault(
                sequence => string.Equals(sequence.Name, requested, StringComparison.OrdinalIgnoreCase));
        if (match is null)
        {
            string available = sequences.Count == 0
                ? "There are no saved sequences."
                : "Available: " + string.Join(", ", sequences.Select(sequence => $"\"{sequence.Name}\"")) + ".";
            return ToolCallResult.Error($"No saved sequence named \"{requested}\". {available}");
        }

        // Passing match.Name rather than the request sends the stored spelling, e.g. "galaxy
        // night" even if "GALAXY NIGHT" was typed.
        return FromOperation(await Observatory.LoadSequenceAsync(match.Name, cancellationToken).ConfigureAwait(false));
    }
}
