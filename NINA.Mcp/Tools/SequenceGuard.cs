namespace NINA.Mcp.Tools;

/// <summary>How strictly a sequence tool guards in-flight work.</summary>
internal enum SequenceGuard
{
    /// <summary>No guard: these tools edit or read the tree and never touch hardware.</summary>
    None,

    /// <summary>
    /// Refused while a sequence runs unless <c>force</c> is true. The running sequence
    /// also owns the whole rig, so an interrupting command normally brings its own operation
    /// conflict (capture busy, focuser halting).
    /// </summary>
    Forceable,

    /// <summary>
    /// Always refused while a sequence runs; the client must stop the sequence first.
    /// Connection changes and new hardware commands have no <c>force</c>: an operation
    /// that claims a free resource would simply start fighting the sequencer for that device.
    /// </summary>
    Strict,
}
