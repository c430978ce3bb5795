/*
 * Checks a user-chosen file name and asks the observatory to save the current sequence under it.
 * All name rules live in NormalizeName, which returns the cleaned name or throws
 * ToolArgumentException. ExecuteAsync then passes that name and the overwrite flag, false unless
 * given, on to SaveSequenceAsync.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Saves the current advanced sequence into NINA's sequence folder under a
/// user-chosen file name.
/// </summary>
internal sealed class SaveSequenceTool : ObservatoryTool
{
    /// <summary>Maximum file name length.</summary>
    public const int MaxNameLength = 100;

    public SaveSequenceTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "save_sequence";

    public override string Title => "Save sequence";

    public override string Description =>
        "Saves the current advanced sequence to the profile's sequence folder under 'name' (without " +
        "extension; it appears in list_saved_sequences and can be loaded later with load_sequence). Names " +
        "may contain letters, digits, spaces, '-', '_' and '.', no path separators. An existing file with " +
        "that name is only replaced with overwrite: true. Allowed while the sequence runs (it only writes a " +
        "file); like NINA's Save As, the sequence then takes the new name, which also changes " +
        "$$SEQUENCETITLE$$ in the file names of the frames still to come.";

    public override ToolAnnotations Annotations => ToolAnnotations.ChangeDestructive;

    /// <summary>
    /// None, so saving is allowed while a sequence runs, as the description states.
    /// </summary>
    public override SequenceGuard Guard => SequenceGuard.None;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.String(
            "name",
            "File name without extension, e.g. \"M42 Ha-OIII 2026-10-11\".",
            required: true,
            maxLength: MaxNameLength + 5);
        arguments.Boolean(
            "overwrite",
            "Replace an existing sequence with the same name. Default false.",
            defaultValue: false);
    }

    protected override async Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        string name = NormalizeName(arguments.GetString("name", required: true)!);
        bool overwrite = arguments.GetBool("overwrite") ?? false;
        return FromOperation(await Observatory.SaveSequenceAsync(name, overwrite, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Trims the file name, strips an optional ".json" suffix and validates
    /// the remainder against the allowed character set.
    /// </summary>
    public static string NormalizeName(string raw)
    {
        // Trimming first lets a suffix followed by spaces still be recognised.
        string name = raw.Trim();
        if (name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            // Drops the five suffix characters and any spaces before them: "M42 run.json" becomes
            // "M42 run", and "M42 .json" becomes "M42".
            name = name[..^5].TrimEnd();
        }

        // Catches blank input as well as a bare ".json".
        if (name.Length == 0)
        {
            throw new ToolArgumentException("Argument 'name' must not be empty.");
        }

        if (name.Length > MaxNameLength)
        {
            throw new ToolArgumentException($"Argument 'name' must be at most {MaxNameLength} characters long.");
        }

        // The null default means every character passed IsAllowed.
        char? invalid = name.Select(character => (char?)character).FirstOrDefault(character => !IsAllowed(character!.Value));
        if (invalid is not null)
        {
            throw new ToolArgumentException(
                $"Argument 'name' contains '{invalid}'. Allowed are letters, digits, spaces, '-', '_' and '.'; " +
                "no path separators.");
        }

        // Dots are allowed inside a name but not at either end, which rules out ".", ".." and
        // names such as ".hidden".
        if (name.StartsWith('.') || name.EndsWith('.'))
        {
            throw new ToolArgumentException("Argument 'name' must not start or end with '.'.");
        }

        return name;
    }

    /// <summary>
    /// char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII. '/', '\\' and ':'
    /// fail this test, so path separators are rejected.
    /// </summary>
    private static bool IsAllowed(char character) =>
        char.IsLetterOrDigit(character) || character is ' ' or '-' or '.' or '_';
}
