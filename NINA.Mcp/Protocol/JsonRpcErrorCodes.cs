/*
 * Names the five JSON-RPC 2.0 predefined error codes as integer constants with their reserved
 * values.
 */
namespace NINA.Mcp.Protocol;

/// <summary>The JSON-RPC 2.0 standard error codes.</summary>
public static class JsonRpcErrorCodes
{
    public const int ParseError = -32700;
    public const int InvalidRequest = -32600;
    public const int MethodNotFound = -32601;
    public const int InvalidParams = -32602;
    public const int InternalError = -32603;
}
