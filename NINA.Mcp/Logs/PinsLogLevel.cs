namespace NINA.Mcp.Logs;

/// <summary>
/// Severity as pins records and NINA logs it ("Trace" … "Fatal"). <c>Serilog.Events.LogEventLevel</c>
/// has the same ordering and spelling, so the real log source converts between the two 1:1.
/// </summary>
public enum PinsLogLevel
{
    /// <summary>
    /// Order and spelling mirror Serilog's levels; reordering breaks the 1:1 conversion.
    /// </summary>
    Trace,
    Debug,
    Info,
    Warning,
    Error,
    Fatal,
}
