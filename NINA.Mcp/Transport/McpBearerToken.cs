using System.Security.Cryptography;
using System.Text;

namespace NINA.Mcp.Transport;

/// <summary>
/// The bearer token clients must send. Without a token the server runs read-only and no request is
/// refused for want of one.
/// </summary>
public sealed class McpBearerToken(string? token)
{
    private readonly byte[]? expected = string.IsNullOrEmpty(token) ? null : Encoding.UTF8.GetBytes(token);

    public bool IsAuthorized(string authorizationHeader)
    {
        if (expected is null)
        {
            return true;
        }

        const string scheme = "Bearer ";
        return authorizationHeader.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)
            && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(authorizationHeader[scheme.Length..].Trim()), expected);
    }
}
