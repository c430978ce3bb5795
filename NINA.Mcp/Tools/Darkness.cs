namespace NINA.Mcp.Tools;

/// <summary>Darkness threshold used by <see cref="NightPlanner"/>.</summary>
internal enum Darkness
{
    /// <summary>NINA's "Dark" twilight band: the sun at least 18 degrees below the horizon.</summary>
    Astronomical,

    /// <summary>NINA's "Twilight" band: sun 12 to 18 degrees below — twilight flats and similar.</summary>
    Nautical,
}
