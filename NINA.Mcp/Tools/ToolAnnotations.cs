namespace NINA.Mcp.Tools;

/// <summary>
/// Hints describing what calling a tool may do.
/// </summary>
/// <param name="ReadOnly">The tool only reads state and changes nothing.</param>
/// <param name="Destructive">The tool may do something that cannot simply be undone.</param>
/// <param name="Idempotent">Repeating the tool with the same arguments does nothing further.</param>
public sealed record ToolAnnotations(bool ReadOnly, bool Destructive, bool Idempotent)
{
    public static ToolAnnotations Query { get; } = new(ReadOnly: true, Destructive: false, Idempotent: true);

    public static ToolAnnotations Change { get; } = new(ReadOnly: false, Destructive: false, Idempotent: false);

    public static ToolAnnotations ChangeDestructive { get; } = new(ReadOnly: false, Destructive: true, Idempotent: false);

    /// <summary>
    /// Hardware has the same flags as ChangeDestructive. Since records compare by value, the two
    /// are equal and differ only in name.
    /// </summary>
    public static ToolAnnotations Hardware { get; } = new(ReadOnly: false, Destructive: true, Idempotent: false);

    /// <summary>
    /// Stop is idempotent because repeating a stop does nothing more.
    /// </summary>
    public static ToolAnnotations Stop { get; } = new(ReadOnly: false, Destructive: false, Idempotent: true);
}
