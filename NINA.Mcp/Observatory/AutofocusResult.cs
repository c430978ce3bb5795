/*
 * Records an autofocus outcome; position, HFR, filter and temperature are nullable.
 */
namespace NINA.Mcp.Observatory;

public sealed record AutofocusResult(
    bool Success,
    string Message,
    int? Position,
    double? Hfr,
    string? Filter,
    double? Temperature);
