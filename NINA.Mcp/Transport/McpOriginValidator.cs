using System.Net;
using System.Net.Sockets;

namespace NINA.Mcp.Transport;

/// <summary>Validates the Origin header.</summary>
public sealed class McpOriginValidator
{
    private readonly string machineName;
    private readonly HashSet<string> allowedOrigins;

    public McpOriginValidator(McpServerOptions options)
        : this(options, Environment.MachineName) { }

    public McpOriginValidator(McpServerOptions options, string machineName)
    {
        // A trailing dot is removed so "host." and "host" compare equal, matching the trim applied
        // to received hosts.
        this.machineName = machineName.TrimEnd('.');
        allowedOrigins = new HashSet<string>(StringComparer.Ordinal);
        foreach (var origin in options.AllowedOrigins)
        {
            // Configured origins that do not parse or have no port are dropped rather than failing
            // construction.
            var normalized = Normalize(origin);
            if (normalized is not null)
            {
                allowedOrigins.Add(normalized);
            }
        }
    }

    public bool IsAllowed(string? origin)
    {
        // Non-browser clients send no Origin at all, which the spec exempts.
        if (string.IsNullOrEmpty(origin))
        {
            return true;
        }

        // A value that is not an absolute URI with a host, such as "null", is refused.
        if (!Uri.TryCreate(origin.Trim(), UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
        {
            return false;
        }

        // Local and private hosts pass without appearing in AllowedOrigins.
        if (IsLocalHost(uri))
        {
            return true;
        }

        var normalized = Normalize(uri);
        return normalized is not null && allowedOrigins.Contains(normalized);
    }

    private bool IsLocalHost(Uri uri)
    {
        // Uri.HostNameType alone cannot separate [::1] from [::2]; DnsSafeHost hands either the
        // dotted quad or the bare address to IPAddress.Parse.
        if (uri.HostNameType is UriHostNameType.IPv4 or UriHostNameType.IPv6)
        {
            return IPAddress.TryParse(uri.DnsSafeHost, out var address) && IsLocalAddress(address);
        }

        if (uri.HostNameType != UriHostNameType.Dns)
        {
            return false;                                   // basic or unknown forms
        }

        var host = uri.DnsSafeHost.TrimEnd('.');
        if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // DNS rebinding: localhost.attacker.example resolves to an attacker's server, so it must not pass.
        if (machineName.Length == 0)
        {
            return false;
        }

        // The machine's own name, bare or as its mDNS name; other .local hosts are separate devices.
        return host.Equals(machineName, StringComparison.OrdinalIgnoreCase)
            || host.Equals(machineName + ".local", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Loopback, unique local, link local, IPv4 private and shared address ranges.
    /// IPAddress.IsPrivate does not exist in .NET, so the prefixes are spelled out.
    /// </summary>
    public static bool IsLocalAddress(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
        {
            address = address.MapToIPv4();
        }

        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
            var b = address.GetAddressBytes();
            // The masks accept second bytes 16 to 31 after 172 and 64 to 127 after 100.
            return b[0] == 127                              // loopback
                || b[0] == 10                               // 10.0.0.0/8
                || (b[0] == 172 && (b[1] & 0xF0) == 0x10)   // 172.16.0.0/12
                || (b[0] == 192 && b[1] == 168)             // 192.168.0.0/16
                || (b[0] == 169 && b[1] == 254)             // 169.254.0.0/16, link local
                || (b[0] == 100 && (b[1] & 0xC0) == 0x40);  // 100.64.0.0/10, shared space
        }

        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            var b = address.GetAddressBytes();
            return IPAddress.IPv6Loopback.Equals(address)   // ::1
                || (b[0] & 0xFE) == 0xFC                    // fc00::/7, unique local
                || (b[0] == 0xFE && (b[1] & 0xC0) == 0x80); // fe80::/10, link local
        }

        return false;
    }

    /// <summary>
    /// Scheme, host and port, lower-cased, so configured and received origins compare exactly.
    /// </summary>
    private static string? Normalize(string origin)
    {
        if (!Uri.TryCreate(origin.Trim(), UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }

        return Normalize(uri);
    }

    private static string? Normalize(Uri uri)
    {
        if (uri.Port < 0)
        {
            return null;
        }

        return $"{uri.Scheme.ToLowerInvariant()}://{uri.Host.ToLowerInvariant()}:{uri.Port}";
    }
}
