/*
 * Outcome of an operation with a message; Ok sets Success to true and Fail to false.
 */
namespace NINA.Mcp.Observatory;

public sealed record OperationResult(bool Success, string Message)
{
    public static OperationResult Ok(string message) => new(true, message);

    public static OperationResult Fail(string message) => new(false, message);
}
