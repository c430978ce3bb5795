namespace NINA.Mcp.Logs;

/// <summary>
/// A log file on disk and when it was last written.
/// </summary>
public sealed record PinsLogFile(string Path, DateTime LastWriteTimeUtc)
{
    /// <summary>
    /// Taken from the path string alone; the disk is not consulted.
    /// </summary>
    public string Name => System.IO.Path.GetFileName(Path);
}
