namespace NINA.Mcp.Tools;

/// <summary>The value space an argument accepts.</summary>
internal enum ArgumentType
{
    /// <summary>
    /// RightAscension and Declination arrive as strings but must also parse as coordinates, so bad
    /// values fail before any slew.
    /// </summary>
    Number,
    Integer,
    Boolean,
    String,
    Enum,

    /// <summary>A string that is also checked as right ascension (decimal hours or h/m/s), so it fails at parse, not mid-slew.</summary>
    RightAscension,

    /// <summary>A string that is also checked as declination (decimal degrees or d/m/s).</summary>
    Declination,

    /// <summary>A non-empty array of objects; each element goes through the same per-field schema as a standalone value.</summary>
    ObjectArray,
}
