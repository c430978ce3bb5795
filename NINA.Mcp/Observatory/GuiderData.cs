using System.Collections.Generic;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Guider status payload. <see cref="Available"/> is false when the guider
/// cannot be read; <see cref="Message"/> then explains why.
/// </summary>
public sealed record GuiderData(
    bool Available,
    string Message,
    IReadOnlyDictionary<string, object>? Data)
{
    /// <summary>
    /// Data is always null in this form, so check Available before reading it.
    /// </summary>
    public static GuiderData Unavailable(string message) => new(false, message, null);
}
